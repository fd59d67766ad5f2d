-- Brings a database made by an earlier release of the same major version up to this one. It runs
-- after SchemaCreate, which has already added the tables a newer release brings; on a new
-- database there is nothing to upgrade. The version written here is the one InsertData gives a
-- new database.
update dbo."General" set "DBVersion" = '2.0' where "DBVersion" is distinct from '2.0';
