-- Creates the database; the installer puts its name in place of ### and runs this on master
-- (the maintenance database). One statement only: CREATE DATABASE may not run inside a batch.
create database "###" encoding 'UTF8' template template0
