-- The database user: the role the server connects as (Integrated Security, the role the start
-- sets up) works in schema dbo, as the SQL Server user did with default schema dbo. It owns what
-- it creates here, so it needs no further grants. Runs again harmlessly on an existing database.
create schema if not exists dbo;
do $$
begin
    execute format('alter role %I in database %I set search_path = dbo, public', current_user, current_database());
end
$$;
-- citext: the text SQL Server compares case-insensitively; pgcrypto: the stored passwords.
create extension if not exists citext;
create extension if not exists pgcrypto with schema public;
