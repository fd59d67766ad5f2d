-- The rows the server needs to start and to let the administrator sign in. Rows already there
-- are kept, so this also runs on a converted or emptied database.

-- General: the database version (GetDbVersion) and the site licence slot.
insert into dbo."General" ("DBVersion")
select '2.0' where not exists (select 1 from dbo."General");

-- The key the local users' passwords are encrypted with (PasswordSet/PasswordGet).
insert into dbo."EncryptionKey" ("Id", "Value")
select 1, encode(public.gen_random_bytes(32), 'hex') where not exists (select 1 from dbo."EncryptionKey");

-- The root of the location tree, the company (location 1).
insert into dbo."Location" ("LocationID", "Name", "ParentID", "Type", "SequentialNum")
select 1, 'Company', null, 1, 1 where not exists (select 1 from dbo."Location" where "Type" = 1);
select setval(pg_get_serial_sequence('dbo."Location"', 'LocationID'), greatest(max("LocationID"), 1)) from dbo."Location";

-- The built-in permission groups (PermGroupType): Administrators may do everything, ReadOnly
-- may look.
insert into dbo."PermGroup" ("Name", "Description", "Type")
select 'Administrators', 'Full access', 1 where not exists (select 1 from dbo."PermGroup" where "Type" = 1);
insert into dbo."PermGroup" ("Name", "Description", "Type")
select 'ReadOnly', 'View only', 2 where not exists (select 1 from dbo."PermGroup" where "Type" = 2);

-- The permission tree: one node per part of the application, with its View and Edit actions.
insert into dbo."Permission" ("TreeID", "Name", "ParentID")
select v.id, v.name, v.parent
from (values
    (1, 'Locations', null), (2, 'Locations.View', 1), (3, 'Locations.Edit', 1),
    (4, 'RackEquipment', null), (5, 'RackEquipment.View', 4), (6, 'RackEquipment.Edit', 4),
    (7, 'Ports', null), (8, 'Ports.View', 7), (9, 'Ports.Edit', 7),
    (10, 'PortConnections', null), (11, 'PortConnections.View', 10), (12, 'PortConnections.Edit', 10),
    (13, 'WorkOrders', null), (14, 'WorkOrders.View', 13), (15, 'WorkOrders.Edit', 13),
    (16, 'Alarms', null), (17, 'Alarms.View', 16), (18, 'Alarms.Edit', 16),
    (19, 'Scanners', null), (20, 'Scanners.View', 19), (21, 'Scanners.Edit', 19),
    (22, 'Discovery', null), (23, 'Discovery.View', 22), (24, 'Discovery.Edit', 22),
    (25, 'Clusters', null), (26, 'Clusters.View', 25), (27, 'Clusters.Edit', 25),
    (28, 'Reports', null), (29, 'Reports.View', 28), (30, 'Reports.Edit', 28),
    (31, 'Logs', null), (32, 'Logs.View', 31), (33, 'Logs.Edit', 31),
    (34, 'Dashboard', null), (35, 'Dashboard.View', 34), (36, 'Dashboard.Edit', 34),
    (37, 'Pictures', null), (38, 'Pictures.View', 37), (39, 'Pictures.Edit', 37),
    (40, 'Users', null), (41, 'Users.View', 40), (42, 'Users.Edit', 40),
    (43, 'Configuration', null), (44, 'Configuration.View', 43), (45, 'Configuration.Edit', 43),
    (46, 'Smtp', null), (47, 'Smtp.View', 46), (48, 'Smtp.Edit', 46),
    (49, 'Snmp', null), (50, 'Snmp.View', 49), (51, 'Snmp.Edit', 49)
) as v (id, name, parent)
where not exists (select 1 from dbo."Permission" p where p."TreeID" = v.id)
order by v.id;

-- Administrators hold every node, ReadOnly the parts and their View actions.
insert into dbo."PermGroupNodes" ("PermGroupID", "PermTreeID")
select g."GrpID", p."TreeID"
from dbo."PermGroup" g
join dbo."Permission" p on g."Type" = 1 or p."ParentID" is null or p."Name" like '%.View'
where g."Type" in (1, 2)
  and not exists (select 1 from dbo."PermGroupNodes" n where n."PermGroupID" = g."GrpID" and n."PermTreeID" = p."TreeID");

-- The default administrator, a local user of the Administrators group; password "admin",
-- encrypted as PasswordSet does (the functions are made after this script).
insert into dbo."User" ("FirstName", "LastName", "Login", "Description", "ShowAlarm", "SendEmail", "SendSMS",
                        "Active", "IsActiveDirectoryUser", "PermGroupID")
select 'System', 'Administrator', 'admin', 'Default administrator', true, false, false, true, false,
       (select min("GrpID") from dbo."PermGroup" where "Type" = 1)
where not exists (select 1 from dbo."User" where "Login" = 'admin' and not "IsActiveDirectoryUser");
update dbo."User"
set "Password" = encode(public.pgp_sym_encrypt('admin', (select "Value" from dbo."EncryptionKey" where "Id" = 1)), 'base64')
where "Login" = 'admin' and not "IsActiveDirectoryUser" and "Password" is null;

-- One schedule per timed job (TimedJob reads its row by JobName). Type is SchedulingType:
-- 0 off, 1 hourly, 2 daily, 6 every Frequency minutes; Hour is the hour of day for daily jobs.
-- E-mail and directory synchronization stay off until they are set up; the dashboard collectors
-- (History, Alarm) run at their default frequency and do nothing without a dashboard key.
insert into dbo."ScheduledBackup" ("Type", "Frequency", "MonthInYear", "DayOfWeek", "DayInMonth", "Hour", "JobName")
select v.type, v.frequency, 1, 0, 1, v.hour, v.job
from (values
    (2, 1, 2, 'Backup'),
    (6, 2, 0, 'History'),
    (1, 1, 0, 'ChangeCleanup'),
    (1, 1, 0, 'Discovery'),
    (0, 0, 0, 'SendEmail'),
    (0, 0, 0, 'UserSynchronization'),
    (6, 2, 0, 'Alarm'),
    (2, 1, 1, 'SwitchDiscovery')
) as v (type, frequency, hour, job)
where not exists (select 1 from dbo."ScheduledBackup" s where s."JobName" = v.job);

-- One status row per StatusLogCategory (the ID is the enum value): StatusLogManager marks it raised
-- or cleared while the work it names runs.
insert into dbo."StatusLog" ("StatusLogID", "Message")
select v.id, v.message
from (values
    (1, 'Database backup in progress'),
    (2, 'Switch discovery in progress'),
    (3, 'Global discovery in progress'),
    (4, 'Adding a scanner licence'),
    (5, 'Uploading a map'),
    (6, 'Validating the site licence'),
    (7, 'Synchronizing the dashboards')
) as v (id, message)
where not exists (select 1 from dbo."StatusLog" s where s."StatusLogID" = v.id);
select setval(pg_get_serial_sequence('dbo."StatusLog"', 'StatusLogID'), greatest(max("StatusLogID"), 1)) from dbo."StatusLog";
