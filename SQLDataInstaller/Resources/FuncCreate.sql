-- The functions: the function imports of the model that only read, returning rows. Named and with
-- parameters as the model spells them, called as SELECT * FROM "dbo"."Name"("Parameter" => value).
-- Made with CREATE OR REPLACE, so this runs again on an existing database.

-- A location and every location below it, with their depth (0 for the location itself).
create or replace function dbo."LocationTree"("LocationID" integer)
returns table ("LocationID" integer, "Depth" integer) language sql stable as $$
    with recursive tree as (
        select l."LocationID", 0 as depth from dbo."Location" l where l."LocationID" = $1
        union all
        select c."LocationID", t.depth + 1 from dbo."Location" c join tree t on c."ParentID" = t."LocationID"
        where t.depth < 100)
    select tree."LocationID", tree.depth from tree
$$;

-- The locations under ParentID, down to Level levels (children are level 1); all levels when
-- Level is null. ParentID 0 is the top, above the locations without a parent (level 1).
create or replace function dbo."GetLocationByParentID"("ParentID" integer, "Level" integer)
returns setof dbo."Location" language sql stable as $$
    select l.* from dbo."Location" l
    join (select t."LocationID", t."Depth" from dbo."LocationTree"($1) t
          union all
          select t."LocationID", t."Depth" + 1 from dbo."Location" r cross join lateral dbo."LocationTree"(r."LocationID") t
          where $1 = 0 and r."ParentID" is null) t on t."LocationID" = l."LocationID"
    where t."Depth" between 1 and coalesce($2, 100)
    order by t."Depth", l."ParentID", l."SequentialNum", l."LocationID"
$$;

-- The locations of the given type anywhere under AncestorID.
create or replace function dbo."GetDescendantsByIdAndType"("AncestorID" integer, "type" integer)
returns table ("DescendantID" integer, "DescendantName" text) language sql stable as $$
    select l."LocationID", l."Name"::text from dbo."Location" l
    join dbo."LocationTree"($1) t on t."LocationID" = l."LocationID"
    where t."Depth" > 0 and l."Type" = $2
    order by l."LocationID"
$$;

-- The scanner the panel is attached to (through the scanner port that holds the panel).
create or replace function dbo."GetScannerByPanelId"("panelId" integer)
returns table ("EquipID" integer, "EquipType" integer, "EquipName" text, "Unum" integer, "Usize" integer,
    "AssetTag" text, "ModelNumber" text, "SerialNumber" text, "Manufacturer" text, "NumOfPorts" integer, "IP" text,
    "Mac" text, "HW" integer, "FW" integer, "SW" integer, "Architecture" integer, "IsAutoDetect" boolean)
language sql stable as $$
    select distinct e."EquipID", e."EquipType", e."EquipName"::text, e."Unum", e."Usize", e."AssetTag", e."ModelNumber",
           e."SerialNumber", e."Manufacturer", s."NumOfPorts", s."IP", s."Mac"::text, s."HW", s."FW", s."SW",
           s."Architecture", s."IsAutoDetect"
    from dbo."ScannerPort" sp
    join dbo."Scanner" s on s."EquipID" = sp."ScannerID"
    join dbo."RackEquipment" e on e."EquipID" = s."EquipID"
    where sp."BasePanelID" = $1
$$;

create or replace function dbo."AlarmsGetByScannerID"("ScannerID" integer)
returns table ("AlarmID" integer) language sql stable as $$
    select a."AlarmID" from dbo."Alarm" a
    where a."ScannerID" = $1
       or a."ScannerPortID" in (select sp."ScannerPortID" from dbo."ScannerPort" sp where sp."ScannerID" = $1)
    order by a."AlarmID"
$$;

-- A local user's password as it was set; null when the user has none.
create or replace function dbo."PasswordGet"("UserID" integer)
returns table ("Password" text) language sql stable as $$
    select case when u."Password" is null then null
                else public.pgp_sym_decrypt(decode(u."Password", 'base64'), (select k."Value" from dbo."EncryptionKey" k where k."Id" = 1)) end
    from dbo."User" u where u."UserID" = $1
$$;

-- The stored site licence (null when there is none).
create or replace function dbo."LicenseGet"("Id" integer)
returns table ("License" bytea) language sql stable as $$
    select g."License" from dbo."General" g where g."Id" = $1
$$;

-- The dashboard history of one kind of object and its categories, oldest first. A null category
-- matches rows without that category; the two categories may be stored either way round.
create or replace function dbo."GetDataHistory"("ObjectType" text, "Category1" text, "Category2" text)
returns setof dbo."DataHistory" language sql stable as $$
    select h.* from dbo."DataHistory" h
    where h."ObjectType" = $1
      and ((h."Category1" is not distinct from $2 and h."Category2" is not distinct from $3)
        or (h."Category1" is not distinct from $3 and h."Category2" is not distinct from $2))
    order by h."Date", h."Id"
$$;

-- How many objects of a kind there are in each state, under the location objectId (the whole
-- site when null): one row per state, zero included. Kinds and their states:
--   Alarms: New, Open, Closed, Archived (category1, when given, the alarm category's name or number);
--   Work Orders: Prospective, Current, PastDue, Done, Cancelled;
--   Devices: Other, PC, Laptop, Printer, VoIP Phone;
--   Channels (smart panel ports by channel state): Unused, Undetected, Detected, Partial, FullChannel,
--   Unstable, Undefined;
--   Smart Ports, Passive Ports, Contact Ports, Server Ports, Switch Ports, Scanner Ports:
--   Connected, Disconnected.
create or replace function dbo."CollectDataByObjectId"("objectId" integer, "objectType" text, "category1" text, "category2" text)
returns table ("Name" text, "Value" integer) language sql stable as $$
    with places as (
        select t."LocationID" from dbo."LocationTree"($1) t),
    equipment as (
        select e."EquipID" from dbo."RackEquipment" e
        where $1 is null or e."RackID" in (select "LocationID" from places)),
    alarm_category (id, name) as (values (1, 'Scanner'), (2, 'SmartPanel'), (4, 'Patch Cord'), (5, 'Work Order'),
        (6, 'Smart Panel Port'), (7, 'Scanner Port'), (8, 'Discovery'), (9, 'Licensing'), (10, 'General'),
        (12, 'Active Directory'), (13, 'Passive Port'), (15, 'Contact Port')),
    states (kind, name, value) as (values
        ('Alarms', 'New', 0), ('Alarms', 'Open', 1), ('Alarms', 'Closed', 2), ('Alarms', 'Archived', 3),
        ('Work Orders', 'Prospective', 0), ('Work Orders', 'Current', 1), ('Work Orders', 'PastDue', 2),
        ('Work Orders', 'Done', 3), ('Work Orders', 'Cancelled', 4),
        ('Devices', 'Other', 0), ('Devices', 'PC', 1), ('Devices', 'Laptop', 2), ('Devices', 'Printer', 3),
        ('Devices', 'VoIP Phone', 4),
        ('Channels', 'Unused', -1), ('Channels', 'Undetected', 0), ('Channels', 'Detected', 1), ('Channels', 'Partial', 2),
        ('Channels', 'FullChannel', 3), ('Channels', 'Unstable', 4), ('Channels', 'Undefined', 255),
        ('Ports', 'Connected', 1), ('Ports', 'Disconnected', 0)),
    port_kinds (kind, tab) as (values ('Smart Ports', 'SmartPanelPort'), ('Passive Ports', 'PassivePort'),
        ('Contact Ports', 'ContactPanelPort'), ('Server Ports', 'ServerPort'), ('Switch Ports', 'SwitchPort')),
    ports as (
        select p."PortId",
               case when sm."PortId" is not null then 'SmartPanelPort' when pp."PortId" is not null then 'PassivePort'
                    when cp."PortId" is not null then 'ContactPanelPort' when se."PortId" is not null then 'ServerPort'
                    when sw."PortId" is not null then 'SwitchPort' end as tab,
               exists (select 1 from dbo."PortConnection" c
                       where (c."Port1ID" = p."PortId" or c."Port2ID" = p."PortId") and c."Status" in (0, 2, 4, 5)) as connected
        from dbo."Port" p
        left join dbo."SmartPanelPort" sm on sm."PortId" = p."PortId"
        left join dbo."PassivePort" pp on pp."PortId" = p."PortId"
        left join dbo."ContactPanelPort" cp on cp."PortId" = p."PortId"
        left join dbo."ServerPort" se on se."PortId" = p."PortId"
        left join dbo."SwitchPort" sw on sw."PortId" = p."PortId"
        where $1 is null or p."RackEquipmentID" in (select "EquipID" from equipment)
           or p."LocationID" in (select "LocationID" from places)),
    counted (kind, value, n) as (
        select 'Alarms', a."Status", count(*) from dbo."Alarm" a
        where ($1 is null or a."LocationID" in (select "LocationID" from places)
               or a."RackEquipmentID" in (select "EquipID" from equipment)
               or a."ScannerID" in (select "EquipID" from equipment)
               or a."PortID" in (select p."PortId" from dbo."Port" p where p."RackEquipmentID" in (select "EquipID" from equipment)))
          and ($3 is null or a."CategoryID"::text = $3
               or a."CategoryID" in (select id from alarm_category where lower(name) = lower($3)))
        group by a."Status"
        union all
        select 'Work Orders', w."Status", count(*) from dbo."WorkOrder" w
        where $1 is null or w."ScannerID" in (select "EquipID" from equipment)
        group by w."Status"
        union all
        select 'Devices', d."DeviceType", count(*) from dbo."Device" d
        where $1 is null or d."LocationID" in (select "LocationID" from places)
        group by d."DeviceType"
        union all
        select k.kind, case when p.connected then 1 else 0 end, count(*) from ports p join port_kinds k on k.tab = p.tab
        group by k.kind, p.connected
        union all
        select 'Channels', sm."ChannelState", count(*) from dbo."SmartPanelPort" sm join ports p on p."PortId" = sm."PortId"
        group by sm."ChannelState"
        union all
        select 'Scanner Ports', case when sp."IsConnected" then 1 else 0 end, count(*) from dbo."ScannerPort" sp
        where $1 is null or sp."ScannerID" in (select "EquipID" from equipment)
        group by 2)
    select s.name, coalesce(sum(c.n), 0)::integer
    from states s
    left join counted c on c.kind = $2 and c.value = s.value
    where s.kind = case when $2 in (select kind from port_kinds) or $2 = 'Scanner Ports' then 'Ports' else $2 end
    group by s.name, s.value
    order by s.value
$$;

-- The devices under the location objectId by device type.
create or replace function dbo."CollectDevicesByObjectId"("objectId" integer)
returns table ("Name" text, "Value" integer) language sql stable as $$
    select d."Name", d."Value" from dbo."CollectDataByObjectId"($1, 'Devices', null, null) d
$$;
