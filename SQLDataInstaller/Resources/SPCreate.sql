-- The stored procedures: the function imports of the model that change data, and the procedures
-- the server calls by name through SqlClient. Each is a function in schema dbo named and with
-- parameters as the model (or the SqlParameter names) spell them; the server calls them as
-- SELECT * FROM "dbo"."Name"("Parameter" => value). A table-valued @IDs parameter arrives as an
-- integer array. Made with CREATE OR REPLACE, so this runs again on an existing database.

-- Locations ---------------------------------------------------------------------------------

create or replace function dbo."LocationInsert"("Name" text, "ParentID" integer, "Type" integer, "SequentialNum" integer,
    "X" double precision, "Y" double precision, "PictureID" integer)
returns table ("LocationID" integer) language plpgsql as $$
begin
    return query
    insert into dbo."Location" ("Name", "ParentID", "Type", "SequentialNum", "X", "Y", "PictureID")
    values ($1, $2, $3, $4, $5, $6, $7)
    returning "Location"."LocationID";
end
$$;

create or replace function dbo."LocationUpdate"("LocationID" integer, "Name" text, "ParentID" integer, "Type" integer,
    "SequentialNum" integer, "X" double precision, "Y" double precision, "PictureID" integer)
returns void language plpgsql as $$
begin
    update dbo."Location"
    set "Name" = $2, "ParentID" = $3, "Type" = $4, "SequentialNum" = $5, "X" = $6, "Y" = $7, "PictureID" = $8
    where "Location"."LocationID" = $1;
end
$$;

-- Deletes a location with its address and floor links; its picture too when no other location
-- shows it. Its own rows in the typed tables go with it (cascade); its ports and alarms stay,
-- without the location.
create or replace function dbo."LocationDelete"("LocationID" integer, "PictureID" integer)
returns void language plpgsql as $$
begin
    delete from dbo."Address" a where a."LocationID" = $1;
    update dbo."Port" p set "LocationID" = null where p."LocationID" = $1;
    delete from dbo."FloorChildren" f where f."BuildingID" = $1 or f."FloorID" = $1;
    delete from dbo."LocationDashboardTemplate" t where t."LocationID" = $1;
    update dbo."Alarm" a set "LocationID" = null where a."LocationID" = $1;
    delete from dbo."Location" l where l."LocationID" = $1;
    delete from dbo."Picture" p
    where p."ID" = $2 and not exists (select 1 from dbo."Location" l where l."PictureID" = $2);
end
$$;

-- A deleted location takes the locations below it along (DeleteLocation has already cleared
-- their ports, equipment and work orders), with their addresses and floor links; ports and
-- alarms stay, without the location.
create or replace function dbo."LocationDeleteChildren"()
returns trigger language plpgsql as $$
begin
    delete from dbo."Location" l where l."ParentID" = old."LocationID";
    delete from dbo."Address" a where a."LocationID" = old."LocationID";
    update dbo."Port" p set "LocationID" = null where p."LocationID" = old."LocationID";
    delete from dbo."FloorChildren" f where f."BuildingID" = old."LocationID" or f."FloorID" = old."LocationID";
    delete from dbo."LocationDashboardTemplate" t where t."LocationID" = old."LocationID";
    update dbo."Alarm" a set "LocationID" = null where a."LocationID" = old."LocationID";
    return old;
end
$$;
create or replace trigger "TR_Location_DeleteChildren" before delete on dbo."Location"
for each row execute function dbo."LocationDeleteChildren"();

-- The building a location is in (itself for a building), or null.
create or replace function dbo."LocationBuilding"("LocationID" integer)
returns integer language sql stable as $$
    with recursive up ("LocationID", "ParentID", "Type") as (
        select l."LocationID", l."ParentID", l."Type" from dbo."Location" l where l."LocationID" = $1
        union all
        select l."LocationID", l."ParentID", l."Type" from up u join dbo."Location" l on l."LocationID" = u."ParentID"
        where u."Type" <> 3
    )
    select u."LocationID" from up u where u."Type" = 3;
$$;

-- The floor children of a building: one row per floor under it and type of the locations below
-- that floor, Value their number. Recorded as a FloorChildren change of the building, which the
-- change feed loads as that location.
create or replace function dbo."FloorChildrenUpdate"("BuildingID" integer)
returns void language plpgsql as $$
begin
    perform pg_advisory_xact_lock(hashtext('FloorChildren|' || $1));
    delete from dbo."FloorChildren" f where f."BuildingID" = $1;
    with recursive below ("FloorID", "LocationID", "Type") as (
        select fl."LocationID", l."LocationID", l."Type"
        from dbo."Location" fl join dbo."Location" l on l."ParentID" = fl."LocationID"
        where fl."ParentID" = $1 and fl."Type" = 4
        union all
        select b."FloorID", l."LocationID", l."Type" from below b join dbo."Location" l on l."ParentID" = b."LocationID"
    )
    insert into dbo."FloorChildren" ("BuildingID", "FloorID", "Type", "Value")
    select $1, b."FloorID", b."Type", count(*) from below b group by b."FloorID", b."Type";
    insert into dbo."Change" ("EntityType", "EntityID", "ParentEntityType", "ParentID", "OldParentID", "Status", "TimeStamp")
    values ('FloorChildren', $1, '', 0, 0, 1, localtimestamp);
end
$$;

-- A location added, moved, retyped or deleted changes the floor children of its building (both
-- buildings when it moves from one to another).
create or replace function dbo."LocationFloorChildren"()
returns trigger language plpgsql as $$
declare
    v_building integer;
begin
    if tg_op = 'UPDATE' and old."ParentID" is not distinct from new."ParentID" and old."Type" = new."Type" then
        return null;
    end if;
    for v_building in
        select distinct b from unnest(array[dbo."LocationBuilding"(old."ParentID"), dbo."LocationBuilding"(new."ParentID")]) b
        where b is not null
    loop
        perform dbo."FloorChildrenUpdate"(v_building);
    end loop;
    return null;
end
$$;
create or replace trigger "TR_Location_FloorChildren" after insert or delete or update of "ParentID", "Type" on dbo."Location"
for each row execute function dbo."LocationFloorChildren"();

create or replace function dbo."BuildingInsert"("Name" text, "ParentID" integer, "Type" integer, "SequentialNum" integer,
    "X" double precision, "Y" double precision, "PictureID" integer, "NumOfFloors" integer)
returns table ("LocationID" integer) language plpgsql as $$
declare
    v_id integer;
begin
    select i."LocationID" into v_id from dbo."LocationInsert"($1, $2, $3, $4, $5, $6, $7) i;
    insert into dbo."Building" ("LocationID", "NumOfFloors") values (v_id, coalesce($8, 0));
    return query select v_id;
end
$$;

create or replace function dbo."BuildingUpdate"("BuildingID" integer, "Name" text, "ParentID" integer, "Type" integer,
    "SequentialNum" integer, "X" double precision, "Y" double precision, "PictureID" integer, "NumOfFloors" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationUpdate"($1, $2, $3, $4, $5, $6, $7, $8);
    update dbo."Building" b set "NumOfFloors" = coalesce($9, 0) where b."LocationID" = $1;
end
$$;

create or replace function dbo."BuildingDelete"("BuildingID" integer, "PictureID" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationDelete"($1, $2);
end
$$;

create or replace function dbo."FloorInsert"("Name" text, "ParentID" integer, "Type" integer, "SequentialNum" integer,
    "X" double precision, "Y" double precision, "PictureID" integer, "Position" integer)
returns table ("LocationID" integer) language plpgsql as $$
declare
    v_id integer;
begin
    select i."LocationID" into v_id from dbo."LocationInsert"($1, $2, $3, $4, $5, $6, $7) i;
    insert into dbo."Floor" ("LocationID", "Position") values (v_id, coalesce($8, 0));
    return query select v_id;
end
$$;

create or replace function dbo."FloorUpdate"("FloorID" integer, "Name" text, "ParentID" integer, "Type" integer,
    "SequentialNum" integer, "X" double precision, "Y" double precision, "PictureID" integer, "Position" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationUpdate"($1, $2, $3, $4, $5, $6, $7, $8);
    update dbo."Floor" f set "Position" = coalesce($9, 0) where f."LocationID" = $1;
end
$$;

create or replace function dbo."FloorDelete"("FloorID" integer, "PictureID" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationDelete"($1, $2);
end
$$;

-- RackInsert returns the new id as a short, as its function import declares.
create or replace function dbo."RackInsert"("Name" text, "ParentID" integer, "Type" integer, "SequentialNum" integer,
    "X" double precision, "Y" double precision, "PictureID" integer, "NumberOfU" integer)
returns table ("LocationID" smallint) language plpgsql as $$
declare
    v_id integer;
begin
    select i."LocationID" into v_id from dbo."LocationInsert"($1, $2, $3, $4, $5, $6, $7) i;
    insert into dbo."Rack" ("LocationID", "NumberOfU") values (v_id, coalesce($8, 0));
    return query select v_id::smallint;
end
$$;

create or replace function dbo."RackUpdate"("RackID" integer, "Name" text, "ParentID" integer, "Type" integer,
    "SequentialNum" integer, "X" double precision, "Y" double precision, "PictureID" integer, "NumberOfU" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationUpdate"($1, $2, $3, $4, $5, $6, $7, $8);
    update dbo."Rack" r set "NumberOfU" = coalesce($9, 0) where r."LocationID" = $1;
end
$$;

create or replace function dbo."RackDelete"("RackID" integer, "PictureID" integer)
returns void language plpgsql as $$
begin
    update dbo."RackEquipment" e set "RackID" = null where e."RackID" = $1;
    perform dbo."LocationDelete"($1, $2);
end
$$;

create or replace function dbo."OutletInsert"("Name" text, "ParentID" integer, "Type" integer, "SequentialNum" integer,
    "X" double precision, "Y" double precision, "PictureID" integer, "CableType" integer, "CableColor" integer,
    "CableLength" double precision, "Description" text, "SequrityLevel" integer, "MarkedNum" text)
returns table ("LocationID" integer) language plpgsql as $$
declare
    v_id integer;
begin
    select i."LocationID" into v_id from dbo."LocationInsert"($1, $2, $3, $4, $5, $6, $7) i;
    insert into dbo."Outlet" ("LocationID", "CableType", "CableColor", "CableLength", "Description", "SecurityLevel", "MarkedNum")
    values (v_id, $8, $9, $10, $11, $12, $13);
    return query select v_id;
end
$$;

create or replace function dbo."OutletUpdate"("OutletID" integer, "Name" text, "ParentID" integer, "Type" integer,
    "SequentialNum" integer, "X" double precision, "Y" double precision, "PictureID" integer, "CableType" integer,
    "CableColor" integer, "CableLength" double precision, "Description" text, "SequrityLevel" integer, "MarkedNum" text)
returns void language plpgsql as $$
begin
    perform dbo."LocationUpdate"($1, $2, $3, $4, $5, $6, $7, $8);
    update dbo."Outlet" o
    set "CableType" = $9, "CableColor" = $10, "CableLength" = $11, "Description" = $12, "SecurityLevel" = $13, "MarkedNum" = $14
    where o."LocationID" = $1;
end
$$;

create or replace function dbo."OutletDelete"("OutletID" integer, "PictureID" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationDelete"($1, $2);
end
$$;

create or replace function dbo."DeviceInsert"("Name" text, "ParentID" integer, "Type" integer, "SequentialNum" integer,
    "X" double precision, "Y" double precision, "PictureID" integer, "DeviceType" integer, "NumOfPorts" integer,
    "Manufacturer" text, "ModelNumber" text, "SerialNumber" text, "CableColor" integer, "CableType" integer,
    "CableLength" double precision, "AssetTag" text)
returns table ("LocationID" integer) language plpgsql as $$
declare
    v_id integer;
begin
    select i."LocationID" into v_id from dbo."LocationInsert"($1, $2, $3, $4, $5, $6, $7) i;
    insert into dbo."Device" ("LocationID", "DeviceType", "NumOfPorts", "Manufacturer", "ModelNumber", "SerialNumber",
                              "CableColor", "CableType", "CableLength", "AssetTag")
    values (v_id, coalesce($8, 0), $9, $10, $11, $12, $13, $14, $15, $16);
    return query select v_id;
end
$$;

create or replace function dbo."DeviceUpdate"("DeviceID" integer, "Name" text, "ParentID" integer, "Type" integer,
    "SequentialNum" integer, "X" double precision, "Y" double precision, "PictureID" integer, "DeviceType" integer,
    "NumOfPorts" integer, "Manufacturer" text, "ModelNumber" text, "SerialNumber" text, "CableColor" integer,
    "CableType" integer, "CableLength" double precision, "AssetTag" text)
returns void language plpgsql as $$
begin
    perform dbo."LocationUpdate"($1, $2, $3, $4, $5, $6, $7, $8);
    update dbo."Device" d
    set "DeviceType" = coalesce($9, 0), "NumOfPorts" = $10, "Manufacturer" = $11, "ModelNumber" = $12, "SerialNumber" = $13,
        "CableColor" = $14, "CableType" = $15, "CableLength" = $16, "AssetTag" = $17
    where d."LocationID" = $1;
end
$$;

create or replace function dbo."DeviceDelete"("DeviceID" integer, "PictureID" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationDelete"($1, $2);
end
$$;

-- Numbers the children of a parent 1, 2, 3.. in their present order (a null parent: the roots).
create or replace function dbo."LocationRenumber"("ParentID" integer)
returns void language plpgsql as $$
begin
    update dbo."Location" l set "SequentialNum" = o.rn
    from (select c."LocationID", row_number() over (order by c."SequentialNum", c."LocationID") as rn
          from dbo."Location" c where c."ParentID" is not distinct from $1) o
    where l."LocationID" = o."LocationID" and l."SequentialNum" <> o.rn;
end
$$;

-- Moves a location under a new parent, just before the sibling BeforeLocationID (at the end when
-- that is not one of the new parent's children), and numbers both parents' children again.
create or replace function dbo."LocationMove"("LocationID" integer, "BeforeLocationID" integer, "NewParentID" integer)
returns void language plpgsql as $$
declare
    v_old_parent integer;
    v_before integer;
begin
    select l."ParentID" into v_old_parent from dbo."Location" l where l."LocationID" = $1;
    select l."SequentialNum" into v_before from dbo."Location" l
    where l."LocationID" = $2 and l."LocationID" <> $1 and l."ParentID" is not distinct from $3;
    update dbo."Location" l set "ParentID" = $3 where l."LocationID" = $1;
    update dbo."Location" l set "SequentialNum" = o.rn
    from (select c."LocationID",
                 row_number() over (order by case when c."LocationID" = $1 then coalesce(v_before, 2147483647) else c."SequentialNum" end,
                                             case when c."LocationID" = $1 then 0 else 1 end, c."LocationID") as rn
          from dbo."Location" c where c."ParentID" is not distinct from $3) o
    where l."LocationID" = o."LocationID";
    if v_old_parent is distinct from $3 then
        perform dbo."LocationRenumber"(v_old_parent);
    end if;
end
$$;

-- Puts a location last under a new parent.
create or replace function dbo."LocationReparent"("LocationID" integer, "NewParentID" integer)
returns void language plpgsql as $$
begin
    perform dbo."LocationMove"($1, null, $2);
end
$$;

-- Numbers a parent's children in alphabetical order.
create or replace function dbo."LocationSort"("ParentId" integer)
returns void language plpgsql as $$
begin
    update dbo."Location" l set "SequentialNum" = o.rn
    from (select c."LocationID", row_number() over (order by c."Name", c."LocationID") as rn
          from dbo."Location" c where c."ParentID" is not distinct from $1) o
    where l."LocationID" = o."LocationID";
end
$$;

-- Addresses ---------------------------------------------------------------------------------

create or replace function dbo."AddressInsert"("LocationID" integer, "Country" text, "Latitude" double precision,
    "Longitude" double precision, "City" text, "State" text, "Street" text, "Number" text, "PoBox" text, "ZipCode" text)
returns table ("AddressID" integer) language plpgsql as $$
begin
    return query
    insert into dbo."Address" ("LocationID", "Country", "Latitude", "Longitude", "City", "State", "Street", "Number", "PoBox", "ZipCode")
    values ($1, $2, $3, $4, $5, $6, $7, $8, $9, $10)
    returning "Address"."AddressID";
end
$$;

create or replace function dbo."AddressUpdate"("AddressID" integer, "LocationID" integer, "Country" text,
    "Latitude" double precision, "Longitude" double precision, "City" text, "State" text, "Street" text, "Number" text,
    "PoBox" text, "ZipCode" text)
returns void language plpgsql as $$
begin
    update dbo."Address" a
    set "LocationID" = $2, "Country" = $3, "Latitude" = $4, "Longitude" = $5, "City" = $6, "State" = $7, "Street" = $8,
        "Number" = $9, "PoBox" = $10, "ZipCode" = $11
    where a."AddressID" = $1;
end
$$;

create or replace function dbo."AddressDelete"("AddressID" integer, "LocationID" integer)
returns void language plpgsql as $$
begin
    delete from dbo."Address" a where a."AddressID" = $1 and ($2 is null or a."LocationID" = $2);
end
$$;

-- Users and settings ------------------------------------------------------------------------

-- Stores a local user's password encrypted with the database's key (base64 text, as the model's
-- Password column is text); null removes it. PasswordGet gives it back for the sign-in compare.
create or replace function dbo."PasswordSet"("UserID" integer, "Password" text)
returns void language plpgsql as $$
begin
    update dbo."User" u
    set "Password" = case when $2 is null then null
                          else encode(public.pgp_sym_encrypt($2, (select k."Value" from dbo."EncryptionKey" k where k."Id" = 1)), 'base64') end
    where u."UserID" = $1;
end
$$;

create or replace function dbo."LicenseSet"("Id" integer, "License" bytea)
returns void language plpgsql as $$
begin
    update dbo."General" g set "License" = $2 where g."Id" = $1;
end
$$;

-- Writes a backup of the database to the file path, as SQL Server's BACKUP DATABASE does: pg_dump
-- in its custom format (pg_restore reads it back), run by the database server itself (COPY TO
-- PROGRAM) and connected back to it as the current role. name must be this database. The role
-- must be a superuser (or hold pg_execute_server_program), and the server's operating-system user
-- must be able to write to the folder.
create or replace function dbo."Backup"("name" text, "path" text)
returns void language plpgsql as $$
declare
    v_args text[];
    v_command text;
begin
    if $1 is distinct from current_database() then
        raise exception 'Database "%" is not the current database "%"', $1, current_database();
    end if;
    v_args := array[(select c.setting from pg_config c where c.name = 'BINDIR') || '/pg_dump', '--format=custom', '--no-password',
                    '--host=' || coalesce(host(inet_server_addr()), '127.0.0.1'), '--port=' || current_setting('port'),
                    '--username=' || current_user, '--file=' || $2, '--dbname=' || current_database()];
    -- Each argument in single quotes for the shell; a quote inside is written as '\''.
    select string_agg('''' || replace(a, '''', '''\''''') || '''', ' ') into v_command from unnest(v_args) a;
    execute format('copy (select 1) to program %L', v_command);
end
$$;

-- Logs ----------------------------------------------------------------------------------------

-- Writes a log entry (the logging block's database listener): eventID is the user, priority the
-- log category. A parameter sent without a value is null. Returns the new LogId.
create or replace function dbo."WriteLog"("eventID" integer default null, "priority" integer default null,
    "severity" text default null, "title" text default null, "timestamp" timestamp default null,
    "machineName" text default null, "AppDomainName" text default null, "ProcessID" text default null,
    "ProcessName" text default null, "ThreadName" text default null, "Win32ThreadId" text default null,
    "message" text default null, "formattedmessage" text default null)
returns table ("LogId" integer) language plpgsql as $$
begin
    return query
    insert into dbo."Log" ("UserID", "Category", "Severity", "Title", "Timestamp", "MachineName", "AppDomainName",
                           "ProcessID", "ProcessName", "ThreadName", "Win32ThreadId", "Message")
    values (nullif($1, 0), coalesce($2, 0), $3, $4, coalesce($5, localtimestamp), $6, $7, $8, $9, $10, $11, coalesce($12, $13, ''))
    returning "Log"."LogID";
end
$$;

create or replace function dbo."LogsDeleteByIDList"("IDs" integer[])
returns void language plpgsql as $$
begin
    delete from dbo."Log" l where l."LogID" = any($1);
end
$$;

-- Alarms --------------------------------------------------------------------------------------

create or replace function dbo."AlarmsDeleteByIDList"("IDs" integer[])
returns void language plpgsql as $$
begin
    delete from dbo."Alarm" a where a."AlarmID" = any($1);
end
$$;

-- The alarms of a scanner and of its ports.
create or replace function dbo."AlarmsDeleteByScannerID"("ScannerID" integer)
returns void language plpgsql as $$
begin
    delete from dbo."Alarm" a
    where a."ScannerID" = $1
       or a."ScannerPortID" in (select sp."ScannerPortID" from dbo."ScannerPort" sp where sp."ScannerID" = $1);
end
$$;

-- Keeps the newest TotalNumOfAlarmPerScanner alarms of each scanner; returns per scanner how
-- many were deleted.
create or replace function dbo."AlarmsCleanupByScanner"("TotalNumOfAlarmPerScanner" integer)
returns table ("ScannerID" integer, "DelCount" integer) language plpgsql as $$
begin
    return query
    with ranked as (
        select a."AlarmID", a."ScannerID" as scanner,
               row_number() over (partition by a."ScannerID" order by a."Date" desc, a."AlarmID" desc) as rn
        from dbo."Alarm" a where a."ScannerID" is not null),
    deleted as (
        delete from dbo."Alarm" a using ranked r
        where a."AlarmID" = r."AlarmID" and r.rn > $1
        returning r.scanner)
    select d.scanner, count(*)::integer from deleted d group by d.scanner;
end
$$;

-- Keeps the newest TotalNumOfAlarmPerCategory alarms of each category; returns per category how
-- many were deleted.
create or replace function dbo."AlarmsCleanupByCategory"("TotalNumOfAlarmPerCategory" integer)
returns table ("CategoryID" integer, "DelCount" integer) language plpgsql as $$
begin
    return query
    with ranked as (
        select a."AlarmID", a."CategoryID" as category,
               row_number() over (partition by a."CategoryID" order by a."Date" desc, a."AlarmID" desc) as rn
        from dbo."Alarm" a where a."CategoryID" is not null),
    deleted as (
        delete from dbo."Alarm" a using ranked r
        where a."AlarmID" = r."AlarmID" and r.rn > $1
        returning r.category)
    select d.category, count(*)::integer from deleted d group by d.category;
end
$$;

-- Work orders, commands, connections --------------------------------------------------------

create or replace function dbo."WorkOrdersDeleteByIDList"("IDs" integer[])
returns void language plpgsql as $$
begin
    update dbo."Alarm" a set "WorkOrderID" = null where a."WorkOrderID" = any($1);
    delete from dbo."WorkOrder" w where w."WoID" = any($1);
end
$$;

create or replace function dbo."WorkOrdersDeleteByScannerID"("ScannerId" integer)
returns void language plpgsql as $$
declare
    v_ids integer[];
begin
    select array_agg(w."WoID") into v_ids from dbo."WorkOrder" w
    where w."ScannerID" = $1
       or w."ScannerPortID" in (select sp."ScannerPortID" from dbo."ScannerPort" sp where sp."ScannerID" = $1);
    perform dbo."WorkOrdersDeleteByIDList"(coalesce(v_ids, '{}'));
end
$$;

create or replace function dbo."CommandsDeleteByScannerId"("ScannerId" integer)
returns void language plpgsql as $$
begin
    delete from dbo."Command" c where c."ScannerID" = $1;
end
$$;

create or replace function dbo."CommandsDeleteByStatus"("Status" integer)
returns void language plpgsql as $$
begin
    delete from dbo."Command" c where c."Status" = $1;
end
$$;

-- Deletes patch cords (their connection rows); work orders and alarms keep no link to them.
create or replace function dbo."PatchCordsDeleteByIDList"("IDs" integer[])
returns void language plpgsql as $$
begin
    update dbo."WorkOrder" w set "PortConnectionID" = null where w."PortConnectionID" = any($1);
    update dbo."Alarm" a set "PortConnectionID" = null where a."PortConnectionID" = any($1);
    delete from dbo."PortConnection" c where c."Id" = any($1);
end
$$;

-- Forgets what the scanners sensed on the given panels: the patch cords on their ports are no
-- longer connected, and a cord that was only sensed (not designed) is detached.
create or replace function dbo."ClearScannedPorts"("IDs" integer[])
returns void language plpgsql as $$
declare
    v_cords integer[];
begin
    select array_agg(pc."Id") into v_cords
    from dbo."PatchCord" pc join dbo."PortConnection" c on c."Id" = pc."Id"
    where exists (select 1 from dbo."Port" p
                  where p."RackEquipmentID" = any($1) and p."PortId" in (c."Port1ID", c."Port2ID"));
    update dbo."PortConnection" c set "Status" = 1
    from dbo."PatchCord" pc
    where pc."Id" = c."Id" and c."Id" = any(v_cords) and c."Status" = 0 and not pc."IsDesigned";
    update dbo."PatchCord" pc set "IsConnected" = false where pc."Id" = any(v_cords) and pc."IsConnected";
end
$$;

-- Panels --------------------------------------------------------------------------------------

-- A smart panel's version decides whether its copper ports are second generation ports: the
-- G2Port rows come or go with the version G2Smart.
create or replace function dbo."PanelUpdateVersion"("PanelID" integer, "PanelVersion" text)
returns void language plpgsql as $$
begin
    if $2 = 'G2Smart' then
        insert into dbo."G2Port" ("PortId")
        select cp."PortId" from dbo."CopperPort" cp join dbo."Port" p on p."PortId" = cp."PortId"
        where p."RackEquipmentID" = $1 and not exists (select 1 from dbo."G2Port" g where g."PortId" = cp."PortId");
    else
        delete from dbo."G2Port" g
        where g."PortId" in (select p."PortId" from dbo."Port" p where p."RackEquipmentID" = $1);
    end if;
end
$$;

-- Records a change of every switch port connected to the panel's ports, so clients refresh them.
create or replace function dbo."UpdatePanelSwitchPortsChanges"("PanelID" integer)
returns void language plpgsql as $$
begin
    insert into dbo."Change" ("EntityType", "EntityID", "ParentEntityType", "ParentID", "OldParentID", "Status", "TimeStamp")
    select distinct 'Port', sw."PortId", '', 0, 0, 1, localtimestamp
    from dbo."Port" p
    join dbo."PortConnection" c on c."Port1ID" = p."PortId" or c."Port2ID" = p."PortId"
    join dbo."SwitchPort" sw on sw."PortId" = case when c."Port1ID" = p."PortId" then c."Port2ID" else c."Port1ID" end
    where p."RackEquipmentID" = $1
    on conflict ("EntityType", "EntityID", "ParentEntityType", "ParentID", "OldParentID", "Status")
    do update set "TimeStamp" = excluded."TimeStamp";
end
$$;

create or replace function dbo."PanelPortUpdatePortUse"("PanelPortID" integer, "EnablePortUse" boolean, "IsConnected" boolean)
returns void language plpgsql as $$
begin
    update dbo."BasePanelPort" p set "EnablePortUse" = $2, "IsConnected" = $3 where p."PortId" = $1;
end
$$;

-- Changes, dashboard, history -----------------------------------------------------------------

create or replace function dbo."ChangesDeleteByTimestamp"("Date" timestamp)
returns void language plpgsql as $$
begin
    delete from dbo."Change" c where c."TimeStamp" < $1;
end
$$;

-- Two threads may record the same change at once (ChangeMonitor looks for it in its own context
-- only): the later insert replaces the row the other stored, so the change keeps the newest time
-- stamp instead of failing on the key. The lock waits for the other insert to be committed.
create or replace function dbo."ChangeReplace"()
returns trigger language plpgsql as $$
begin
    perform pg_advisory_xact_lock(hashtext(concat_ws('|', new."EntityType", new."EntityID", new."ParentEntityType",
                                                     new."ParentID", new."OldParentID", new."Status")));
    delete from dbo."Change" c
    where c."EntityType" = new."EntityType" and c."EntityID" = new."EntityID" and c."ParentEntityType" = new."ParentEntityType"
      and c."ParentID" = new."ParentID" and c."OldParentID" = new."OldParentID" and c."Status" = new."Status";
    return new;
end
$$;
create or replace trigger "TR_Change_Replace" before insert on dbo."Change"
for each row execute function dbo."ChangeReplace"();

create or replace function dbo."DashboardAlarmsDeleteByStatus"("Status" integer)
returns void language plpgsql as $$
begin
    delete from dbo."DashboardAlarm" d where d."SendStatus" = $1;
end
$$;

create or replace function dbo."DashboardAlarmsUpdateStatus"("IDs" integer[], "Status" integer)
returns void language plpgsql as $$
begin
    update dbo."DashboardAlarm" d set "SendStatus" = $2 where d."Id" = any($1);
end
$$;

-- Queues for the dashboard the alarms raised after Timestamp.
create or replace function dbo."CollectDashboardAlarms"("Timestamp" timestamp)
returns void language plpgsql as $$
begin
    insert into dbo."DashboardAlarm" ("Message", "CreateDate", "SendStatus", "Parameters")
    select coalesce(a."Message", ''), a."Date", 0, a."Parameters"
    from dbo."Alarm" a
    where a."Date" > coalesce($1, '-infinity'::timestamp)
    order by a."Date", a."AlarmID";
end
$$;

-- Takes a sample of the site for the dashboard history: scanners online and offline (given by
-- the server) and the counts CollectDataByObjectId gives for the whole site.
create or replace function dbo."CollectHistoryData"("Online" integer, "Offline" integer)
returns void language plpgsql as $$
declare
    v_now timestamp := localtimestamp(0);
begin
    insert into dbo."DataHistory" ("ObjectType", "State", "Value", "Date")
    values ('Scanners', 'Online', coalesce($1, 0), v_now), ('Scanners', 'Offline', coalesce($2, 0), v_now);
    insert into dbo."DataHistory" ("ObjectType", "State", "Value", "Date")
    select t.object_type, d."Name", coalesce(d."Value", 0), v_now
    from unnest(array['Alarms', 'Work Orders', 'Devices', 'Channels', 'Smart Ports', 'Passive Ports', 'Contact Ports',
                      'Server Ports', 'Switch Ports', 'Scanner Ports']) as t(object_type)
    cross join lateral dbo."CollectDataByObjectId"(null, t.object_type, null, null) d;
end
$$;

-- Keeps one month of dashboard history before Timestamp (the longest period a graph shows).
create or replace function dbo."ClearHistory"("Timestamp" timestamp)
returns void language plpgsql as $$
begin
    delete from dbo."DataHistory" h where h."Date" < coalesce($1, localtimestamp) - interval '1 month';
end
$$;

create or replace function dbo."ClearDataHistory"()
returns void language plpgsql as $$
begin
    delete from dbo."DataHistory";
end
$$;
