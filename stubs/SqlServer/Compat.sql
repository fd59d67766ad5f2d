-- Part of the SQL Server stand-in (SQL Server is replaced by PostgreSQL here): the T-SQL operators,
-- functions and catalog views that the rewritten T-SQL still needs. The stand-in runs it once in each
-- database it opens (see Compat.Ensure); every object is created or replaced, so it may run again.
CREATE EXTENSION IF NOT EXISTS citext;
CREATE SCHEMA IF NOT EXISTS dbo;
CREATE SCHEMA IF NOT EXISTS sys;

-- SQL Server compares a bit with 0/1.
CREATE OR REPLACE FUNCTION dbo.bit_eq(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 = ($2 <> 0)';
CREATE OR REPLACE FUNCTION dbo.bit_eq(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) = $2';
CREATE OR REPLACE FUNCTION dbo.bit_ne(boolean, integer) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT $1 <> ($2 <> 0)';
CREATE OR REPLACE FUNCTION dbo.bit_ne(integer, boolean) RETURNS boolean LANGUAGE sql IMMUTABLE AS 'SELECT ($1 <> 0) <> $2';
DO $$
BEGIN
  IF NOT EXISTS (SELECT 1 FROM pg_operator o JOIN pg_namespace n ON n.oid = o.oprnamespace
                 WHERE n.nspname = 'dbo' AND o.oprname = '=' AND o.oprleft = 'boolean'::regtype AND o.oprright = 'integer'::regtype) THEN
    CREATE OPERATOR dbo.= (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = dbo.bit_eq);
    CREATE OPERATOR dbo.= (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = dbo.bit_eq);
    CREATE OPERATOR dbo.<> (LEFTARG = boolean, RIGHTARG = integer, FUNCTION = dbo.bit_ne);
    CREATE OPERATOR dbo.<> (LEFTARG = integer, RIGHTARG = boolean, FUNCTION = dbo.bit_ne);
    -- T-SQL joins strings with +.
    CREATE OPERATOR dbo.+ (LEFTARG = text, RIGHTARG = text, FUNCTION = textcat);
  END IF;
END
$$;

-- CHARINDEX(find, search[, start]): 1-based position, 0 when absent; case-insensitive like SQL Server.
CREATE OR REPLACE FUNCTION dbo.charindex(text, text) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT strpos(lower($2), lower($1))';
CREATE OR REPLACE FUNCTION dbo.charindex(text, text, integer) RETURNS integer LANGUAGE sql IMMUTABLE AS
  'SELECT CASE WHEN strpos(lower(substr($2, greatest($3, 1))), lower($1)) = 0 THEN 0
               ELSE strpos(lower(substr($2, greatest($3, 1))), lower($1)) + greatest($3, 1) - 1 END';
-- LEN: characters without the trailing blanks.
CREATE OR REPLACE FUNCTION dbo.len(text) RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT length(rtrim($1))';

-- The SQL Server date part names, as PostgreSQL field names.
CREATE OR REPLACE FUNCTION dbo.datepart_field(text) RETURNS text LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE lower($1)
    WHEN 'yy' THEN 'year' WHEN 'yyyy' THEN 'year' WHEN 'qq' THEN 'quarter' WHEN 'q' THEN 'quarter'
    WHEN 'mm' THEN 'month' WHEN 'm' THEN 'month' WHEN 'dayofyear' THEN 'doy' WHEN 'dy' THEN 'doy' WHEN 'y' THEN 'doy'
    WHEN 'dd' THEN 'day' WHEN 'd' THEN 'day' WHEN 'wk' THEN 'week' WHEN 'ww' THEN 'week'
    WHEN 'weekday' THEN 'dow' WHEN 'dw' THEN 'dow' WHEN 'hh' THEN 'hour' WHEN 'mi' THEN 'minute' WHEN 'n' THEN 'minute'
    WHEN 'ss' THEN 'second' WHEN 's' THEN 'second' WHEN 'ms' THEN 'millisecond'
    ELSE lower($1) END
$f$;
CREATE OR REPLACE FUNCTION dbo.datepart(text, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE dbo.datepart_field($1)
    WHEN 'dow' THEN extract(dow FROM $2)::integer + 1
    WHEN 'second' THEN floor(extract(second FROM $2))::integer
    WHEN 'millisecond' THEN (floor(extract(milliseconds FROM $2))::integer % 1000)
    ELSE date_part(dbo.datepart_field($1), $2)::integer END
$f$;
CREATE OR REPLACE FUNCTION dbo.dateadd(text, integer, timestamp) RETURNS timestamp LANGUAGE sql IMMUTABLE AS $f$
  SELECT $3 + CASE dbo.datepart_field($1)
    WHEN 'quarter' THEN make_interval(months => 3 * $2)
    WHEN 'week' THEN make_interval(days => 7 * $2)
    WHEN 'doy' THEN make_interval(days => $2)
    WHEN 'dow' THEN make_interval(days => $2)
    WHEN 'millisecond' THEN make_interval(secs => $2 / 1000.0)
    ELSE ($2 || ' ' || dbo.datepart_field($1))::interval END
$f$;
-- DATEDIFF counts the boundaries crossed, as SQL Server does.
CREATE OR REPLACE FUNCTION dbo.datediff(text, timestamp, timestamp) RETURNS integer LANGUAGE sql IMMUTABLE AS $f$
  SELECT CASE dbo.datepart_field($1)
    WHEN 'year' THEN (date_part('year', $3) - date_part('year', $2))::integer
    WHEN 'quarter' THEN ((date_part('year', $3) - date_part('year', $2)) * 4 + date_part('quarter', $3) - date_part('quarter', $2))::integer
    WHEN 'month' THEN ((date_part('year', $3) - date_part('year', $2)) * 12 + date_part('month', $3) - date_part('month', $2))::integer
    WHEN 'week' THEN ((date_trunc('day', $3)::date - extract(dow FROM $3)::integer) - (date_trunc('day', $2)::date - extract(dow FROM $2)::integer)) / 7
    WHEN 'hour' THEN (extract(epoch FROM date_trunc('hour', $3) - date_trunc('hour', $2)) / 3600)::integer
    WHEN 'minute' THEN (extract(epoch FROM date_trunc('minute', $3) - date_trunc('minute', $2)) / 60)::integer
    WHEN 'second' THEN extract(epoch FROM date_trunc('second', $3) - date_trunc('second', $2))::integer
    WHEN 'millisecond' THEN (extract(epoch FROM $3 - $2) * 1000)::integer
    ELSE $3::date - $2::date END
$f$;
CREATE OR REPLACE FUNCTION dbo.getdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp(3)';
CREATE OR REPLACE FUNCTION dbo.getutcdate() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT (now() AT TIME ZONE ''utc'')::timestamp(3)';
CREATE OR REPLACE FUNCTION dbo.sysdatetime() RETURNS timestamp LANGUAGE sql STABLE AS 'SELECT localtimestamp';
CREATE OR REPLACE FUNCTION dbo.newid() RETURNS uuid LANGUAGE sql VOLATILE AS 'SELECT gen_random_uuid()';

-- The catalog views the code's T-SQL reads. The maintenance database answers as master.
CREATE OR REPLACE VIEW sys.databases AS
  SELECT CASE WHEN d.datname = 'postgres' THEN 'master' ELSE d.datname END::text AS name, d.oid::bigint AS database_id
  FROM pg_database d WHERE NOT d.datistemplate;
CREATE OR REPLACE VIEW sys.all_objects AS
  SELECT c.oid::bigint AS object_id, c.relname::text AS name, c.relnamespace::bigint AS schema_id,
         CASE c.relkind WHEN 'v' THEN 'V' WHEN 'm' THEN 'V' ELSE 'U' END::text AS type
  FROM pg_class c WHERE c.relkind IN ('r', 'p', 'v', 'm')
  UNION ALL
  SELECT p.oid::bigint, p.proname::text, p.pronamespace::bigint,
         CASE WHEN p.prokind = 'p' OR p.proretset THEN 'P' ELSE 'FN' END::text
  FROM pg_proc p;
CREATE OR REPLACE VIEW sys.objects AS
  SELECT o.* FROM sys.all_objects o JOIN pg_namespace n ON n.oid = o.schema_id
  WHERE n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'sys');
-- OBJECT_ID('[schema].[name]'): the id of a table, view or routine, NULL when there is none.
CREATE OR REPLACE FUNCTION dbo.object_id(text) RETURNS bigint LANGUAGE sql STABLE AS $f$
  WITH parts AS (
    SELECT regexp_replace(split_part(n, '.', 1), '^\[|\]$|^"|"$', '', 'g') AS a,
           regexp_replace(split_part(n, '.', 2), '^\[|\]$|^"|"$', '', 'g') AS b
    FROM (SELECT trim($1) AS n) s)
  SELECT o.object_id FROM sys.all_objects o JOIN pg_namespace ns ON ns.oid = o.schema_id, parts
  WHERE (parts.b <> '' AND lower(ns.nspname) = lower(parts.a) AND lower(o.name) = lower(parts.b))
     OR (parts.b = '' AND lower(ns.nspname) = 'dbo' AND lower(o.name) = lower(parts.a))
  ORDER BY o.object_id LIMIT 1
$f$;

-- sp_msforeachtable 'command': runs the command for each user table, ? standing for its name. The
-- T-SQL constraint switches become PostgreSQL's (ALTER TABLE ? NOCHECK / WITH CHECK CHECK CONSTRAINT all).
CREATE OR REPLACE PROCEDURE dbo.sp_msforeachtable(command text) LANGUAGE plpgsql AS $f$
DECLARE
  t record;
  c text := regexp_replace(regexp_replace(command,
      'WITH\s+CHECK\s+CHECK\s+CONSTRAINT\s+all', 'ENABLE TRIGGER ALL', 'i'),
      'NOCHECK\s+CONSTRAINT\s+all', 'DISABLE TRIGGER ALL', 'i');
BEGIN
  FOR t IN SELECT quote_ident(n.nspname) || '.' || quote_ident(r.relname) AS name
           FROM pg_class r JOIN pg_namespace n ON n.oid = r.relnamespace
           WHERE r.relkind IN ('r', 'p') AND n.nspname NOT IN ('pg_catalog', 'information_schema', 'pg_toast', 'sys')
  LOOP
    EXECUTE replace(c, '?', t.name);
  END LOOP;
END
$f$;

CREATE OR REPLACE FUNCTION dbo.sqlstandin_compat() RETURNS integer LANGUAGE sql IMMUTABLE AS 'SELECT 2';
