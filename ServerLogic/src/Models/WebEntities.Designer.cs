using System;
using System.Data.Objects;
using System.Data.Objects.DataClasses;
using System.Data.EntityClient;
using System.Linq.Expressions;
namespace ServerLogic.Models
{
    public partial class WebEntities : ObjectContext
    {
        /// <summary>
        /// Lazy loading is off in every constructor, so navigation properties stay empty until they
        /// are included or loaded.
        /// </summary>
        public WebEntities():base("name=WebEntities", "WebEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = false;
        }
        /// <summary>
        /// Takes a full EF connection string or a "name=..." entry. The container name is fixed to
        /// WebEntities.
        /// </summary>
        public WebEntities(string connectionString):base(connectionString, "WebEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = false;
        }
    
        /// <summary>
        /// The caller keeps ownership of the passed connection.
        /// </summary>
        public WebEntities(EntityConnection connection):base(connection, "WebEntities")
        {
            this.ContextOptions.LazyLoadingEnabled = false;
        }

        /// <summary>
        /// Each set is created on first access and cached for the life of the context.
        /// </summary>
        public ObjectSet<Address> Addresses
        {
            get { return _Addresses  ?? (_Addresses = CreateObjectSet<Address>("Addresses"));  }
        }
        private ObjectSet<Address> _Addresses;

        public ObjectSet<Change> Changes
        {
            get { return _Changes  ?? (_Changes = CreateObjectSet<Change>("Changes"));  }
        }
        private ObjectSet<Change> _Changes;

        public ObjectSet<Cluster> Clusters
        {
            get { return _Clusters  ?? (_Clusters = CreateObjectSet<Cluster>("Clusters"));  }
        }
        private ObjectSet<Cluster> _Clusters;

        public ObjectSet<Command> Commands
        {
            get { return _Commands  ?? (_Commands = CreateObjectSet<Command>("Commands"));  }
        }
        private ObjectSet<Command> _Commands;

        public ObjectSet<Dashboard> Dashboards
        {
            get { return _Dashboards  ?? (_Dashboards = CreateObjectSet<Dashboard>("Dashboards"));  }
        }
        private ObjectSet<Dashboard> _Dashboards;

        public ObjectSet<DashboardAlarm> DashboardAlarms
        {
            get { return _DashboardAlarms  ?? (_DashboardAlarms = CreateObjectSet<DashboardAlarm>("DashboardAlarms"));  }
        }
        private ObjectSet<DashboardAlarm> _DashboardAlarms;

        public ObjectSet<DashboardAlarmsDictionary> DashboardAlarmsDictionaries
        {
            get { return _DashboardAlarmsDictionaries  ?? (_DashboardAlarmsDictionaries = CreateObjectSet<DashboardAlarmsDictionary>("DashboardAlarmsDictionaries"));  }
        }
        private ObjectSet<DashboardAlarmsDictionary> _DashboardAlarmsDictionaries;

        public ObjectSet<DataHistory> DataHistory
        {
            get { return _DataHistory  ?? (_DataHistory = CreateObjectSet<DataHistory>("DataHistory"));  }
        }
        private ObjectSet<DataHistory> _DataHistory;

        public ObjectSet<Domain> Domains
        {
            get { return _Domains  ?? (_Domains = CreateObjectSet<Domain>("Domains"));  }
        }
        private ObjectSet<Domain> _Domains;

        /// <summary>
        /// The set and property share the name General with the entity type, so the type itself
        /// needs a full qualification where the two clash.
        /// </summary>
        public ObjectSet<General> General
        {
            get { return _General  ?? (_General = CreateObjectSet<General>("General"));  }
        }
        private ObjectSet<General> _General;

        public ObjectSet<GeneratedReport> GeneratedReports
        {
            get { return _GeneratedReports  ?? (_GeneratedReports = CreateObjectSet<GeneratedReport>("GeneratedReports"));  }
        }
        private ObjectSet<GeneratedReport> _GeneratedReports;

        public ObjectSet<Location> Locations
        {
            get { return _Locations  ?? (_Locations = CreateObjectSet<Location>("Locations"));  }
        }
        private ObjectSet<Location> _Locations;

        public ObjectSet<Log> Logs
        {
            get { return _Logs  ?? (_Logs = CreateObjectSet<Log>("Logs"));  }
        }
        private ObjectSet<Log> _Logs;

        public ObjectSet<MsgTable> MsgTables
        {
            get { return _MsgTables  ?? (_MsgTables = CreateObjectSet<MsgTable>("MsgTables"));  }
        }
        private ObjectSet<MsgTable> _MsgTables;

        public ObjectSet<PermGroup> PermGroup
        {
            get { return _PermGroup  ?? (_PermGroup = CreateObjectSet<PermGroup>("PermGroup"));  }
        }
        private ObjectSet<PermGroup> _PermGroup;

        public ObjectSet<Permission> Permissions
        {
            get { return _Permissions  ?? (_Permissions = CreateObjectSet<Permission>("Permissions"));  }
        }
        private ObjectSet<Permission> _Permissions;

        public ObjectSet<Picture> Pictures
        {
            get { return _Pictures  ?? (_Pictures = CreateObjectSet<Picture>("Pictures"));  }
        }
        private ObjectSet<Picture> _Pictures;

        public ObjectSet<Port> Ports
        {
            get { return _Ports  ?? (_Ports = CreateObjectSet<Port>("Ports"));  }
        }
        private ObjectSet<Port> _Ports;

        public ObjectSet<RackEquipment> RackEquipment
        {
            get { return _RackEquipment  ?? (_RackEquipment = CreateObjectSet<RackEquipment>("RackEquipment"));  }
        }
        private ObjectSet<RackEquipment> _RackEquipment;

        public ObjectSet<ReportData> ReportDatas
        {
            get { return _ReportDatas  ?? (_ReportDatas = CreateObjectSet<ReportData>("ReportDatas"));  }
        }
        private ObjectSet<ReportData> _ReportDatas;

        public ObjectSet<ReportTemplate> ReportTemplates
        {
            get { return _ReportTemplates  ?? (_ReportTemplates = CreateObjectSet<ReportTemplate>("ReportTemplates"));  }
        }
        private ObjectSet<ReportTemplate> _ReportTemplates;

        public ObjectSet<ScannerLicense> ScannerLicenses
        {
            get { return _ScannerLicenses  ?? (_ScannerLicenses = CreateObjectSet<ScannerLicense>("ScannerLicenses"));  }
        }
        private ObjectSet<ScannerLicense> _ScannerLicenses;

        public ObjectSet<ScannerPort> ScannerPorts
        {
            get { return _ScannerPorts  ?? (_ScannerPorts = CreateObjectSet<ScannerPort>("ScannerPorts"));  }
        }
        private ObjectSet<ScannerPort> _ScannerPorts;

        public ObjectSet<ScheduledBackup> ScheduledBackup
        {
            get { return _ScheduledBackup  ?? (_ScheduledBackup = CreateObjectSet<ScheduledBackup>("ScheduledBackup"));  }
        }
        private ObjectSet<ScheduledBackup> _ScheduledBackup;

        public ObjectSet<SmtpConfig> SmtpConfigs
        {
            get { return _SmtpConfigs  ?? (_SmtpConfigs = CreateObjectSet<SmtpConfig>("SmtpConfigs"));  }
        }
        private ObjectSet<SmtpConfig> _SmtpConfigs;

        public ObjectSet<Subnet> Subnets
        {
            get { return _Subnets  ?? (_Subnets = CreateObjectSet<Subnet>("Subnets"));  }
        }
        private ObjectSet<Subnet> _Subnets;

        public ObjectSet<TrapClient> TrapClients
        {
            get { return _TrapClients  ?? (_TrapClients = CreateObjectSet<TrapClient>("TrapClients"));  }
        }
        private ObjectSet<TrapClient> _TrapClients;

        public ObjectSet<User> Users
        {
            get { return _Users  ?? (_Users = CreateObjectSet<User>("Users"));  }
        }
        private ObjectSet<User> _Users;

        public ObjectSet<UserGroupAlarm> UserGroupAlarms
        {
            get { return _UserGroupAlarms  ?? (_UserGroupAlarms = CreateObjectSet<UserGroupAlarm>("UserGroupAlarms"));  }
        }
        private ObjectSet<UserGroupAlarm> _UserGroupAlarms;

        public ObjectSet<WorkOrder> WorkOrders
        {
            get { return _WorkOrders  ?? (_WorkOrders = CreateObjectSet<WorkOrder>("WorkOrders"));  }
        }
        private ObjectSet<WorkOrder> _WorkOrders;

        public ObjectSet<MacIp> MacIps
        {
            get { return _MacIps  ?? (_MacIps = CreateObjectSet<MacIp>("MacIps"));  }
        }
        private ObjectSet<MacIp> _MacIps;

        public ObjectSet<TempReport> TempReports
        {
            get { return _TempReports  ?? (_TempReports = CreateObjectSet<TempReport>("TempReports"));  }
        }
        private ObjectSet<TempReport> _TempReports;

        public ObjectSet<DashboardGraph> DashboardGraphs
        {
            get { return _DashboardGraphs  ?? (_DashboardGraphs = CreateObjectSet<DashboardGraph>("DashboardGraphs"));  }
        }
        private ObjectSet<DashboardGraph> _DashboardGraphs;

        public ObjectSet<PortConnection> PortConnections
        {
            get { return _PortConnections  ?? (_PortConnections = CreateObjectSet<PortConnection>("PortConnections"));  }
        }
        private ObjectSet<PortConnection> _PortConnections;

        public ObjectSet<Cassette> Cassettes
        {
            get { return _Cassettes  ?? (_Cassettes = CreateObjectSet<Cassette>("Cassettes"));  }
        }
        private ObjectSet<Cassette> _Cassettes;

        public ObjectSet<MPO> MPOes
        {
            get { return _MPOes  ?? (_MPOes = CreateObjectSet<MPO>("MPOes"));  }
        }
        private ObjectSet<MPO> _MPOes;

        public ObjectSet<TerminalEquipmentData> TerminalEquipmentDatas
        {
            get { return _TerminalEquipmentDatas  ?? (_TerminalEquipmentDatas = CreateObjectSet<TerminalEquipmentData>("TerminalEquipmentDatas"));  }
        }
        private ObjectSet<TerminalEquipmentData> _TerminalEquipmentDatas;

        public ObjectSet<Alarm> Alarms
        {
            get { return _Alarms  ?? (_Alarms = CreateObjectSet<Alarm>("Alarms"));  }
        }
        private ObjectSet<Alarm> _Alarms;

        public ObjectSet<StatusLog> StatusLogs
        {
            get { return _StatusLogs  ?? (_StatusLogs = CreateObjectSet<StatusLog>("StatusLogs"));  }
        }
        private ObjectSet<StatusLog> _StatusLogs;

        public ObjectSet<GraphConfiguration> GraphConfigurations
        {
            get { return _GraphConfigurations  ?? (_GraphConfigurations = CreateObjectSet<GraphConfiguration>("GraphConfigurations"));  }
        }
        private ObjectSet<GraphConfiguration> _GraphConfigurations;

        public ObjectSet<FloorChildren> FloorChildrens
        {
            get { return _FloorChildrens  ?? (_FloorChildrens = CreateObjectSet<FloorChildren>("FloorChildrens"));  }
        }
        private ObjectSet<FloorChildren> _FloorChildrens;

        public ObjectSet<DashboardTemplate> DashboardTemplates
        {
            get { return _DashboardTemplates  ?? (_DashboardTemplates = CreateObjectSet<DashboardTemplate>("DashboardTemplates"));  }
        }
        private ObjectSet<DashboardTemplate> _DashboardTemplates;

        public ObjectSet<GraphConfigurationTemplate> GraphConfigurationTemplates
        {
            get { return _GraphConfigurationTemplates  ?? (_GraphConfigurationTemplates = CreateObjectSet<GraphConfigurationTemplate>("GraphConfigurationTemplates"));  }
        }
        private ObjectSet<GraphConfigurationTemplate> _GraphConfigurationTemplates;

        public ObjectSet<LocationDashboardTemplate> LocationDashboardTemplates
        {
            get { return _LocationDashboardTemplates  ?? (_LocationDashboardTemplates = CreateObjectSet<LocationDashboardTemplate>("LocationDashboardTemplates"));  }
        }
        private ObjectSet<LocationDashboardTemplate> _LocationDashboardTemplates;
    

        /// <summary>
        /// Each AddTo helper adds the object to its named set as Added. It is inserted on the next
        /// SaveChanges.
        /// </summary>
        public void AddToAddresses(Address address)
        {
            base.AddObject("Addresses", address);
        }

        public void AddToChanges(Change change)
        {
            base.AddObject("Changes", change);
        }

        public void AddToClusters(Cluster cluster)
        {
            base.AddObject("Clusters", cluster);
        }

        public void AddToCommands(Command command)
        {
            base.AddObject("Commands", command);
        }

        public void AddToDashboards(Dashboard dashboard)
        {
            base.AddObject("Dashboards", dashboard);
        }

        public void AddToDashboardAlarms(DashboardAlarm dashboardAlarm)
        {
            base.AddObject("DashboardAlarms", dashboardAlarm);
        }

        public void AddToDashboardAlarmsDictionaries(DashboardAlarmsDictionary dashboardAlarmsDictionary)
        {
            base.AddObject("DashboardAlarmsDictionaries", dashboardAlarmsDictionary);
        }

        public void AddToDataHistory(DataHistory dataHistory)
        {
            base.AddObject("DataHistory", dataHistory);
        }

        public void AddToDomains(Domain domain)
        {
            base.AddObject("Domains", domain);
        }

        public void AddToGeneral(General general)
        {
            base.AddObject("General", general);
        }

        public void AddToGeneratedReports(GeneratedReport generatedReport)
        {
            base.AddObject("GeneratedReports", generatedReport);
        }

        public void AddToLocations(Location location)
        {
            base.AddObject("Locations", location);
        }

        public void AddToLogs(Log log)
        {
            base.AddObject("Logs", log);
        }

        public void AddToMsgTables(MsgTable msgTable)
        {
            base.AddObject("MsgTables", msgTable);
        }

        public void AddToPermGroup(PermGroup permGroup)
        {
            base.AddObject("PermGroup", permGroup);
        }

        public void AddToPermissions(Permission permission)
        {
            base.AddObject("Permissions", permission);
        }

        public void AddToPictures(Picture picture)
        {
            base.AddObject("Pictures", picture);
        }

        public void AddToPorts(Port port)
        {
            base.AddObject("Ports", port);
        }

        public void AddToRackEquipment(RackEquipment rackEquipment)
        {
            base.AddObject("RackEquipment", rackEquipment);
        }

        public void AddToReportDatas(ReportData reportData)
        {
            base.AddObject("ReportDatas", reportData);
        }

        public void AddToReportTemplates(ReportTemplate reportTemplate)
        {
            base.AddObject("ReportTemplates", reportTemplate);
        }

        public void AddToScannerLicenses(ScannerLicense scannerLicense)
        {
            base.AddObject("ScannerLicenses", scannerLicense);
        }

        public void AddToScannerPorts(ScannerPort scannerPort)
        {
            base.AddObject("ScannerPorts", scannerPort);
        }

        public void AddToScheduledBackup(ScheduledBackup scheduledBackup)
        {
            base.AddObject("ScheduledBackup", scheduledBackup);
        }

        public void AddToSmtpConfigs(SmtpConfig smtpConfig)
        {
            base.AddObject("SmtpConfigs", smtpConfig);
        }

        public void AddToSubnets(Subnet subnet)
        {
            base.AddObject("Subnets", subnet);
        }

        public void AddToTrapClients(TrapClient trapClient)
        {
            base.AddObject("TrapClients", trapClient);
        }

        public void AddToUsers(User user)
        {
            base.AddObject("Users", user);
        }

        public void AddToUserGroupAlarms(UserGroupAlarm userGroupAlarm)
        {
            base.AddObject("UserGroupAlarms", userGroupAlarm);
        }

        public void AddToWorkOrders(WorkOrder workOrder)
        {
            base.AddObject("WorkOrders", workOrder);
        }

        public void AddToMacIps(MacIp macIp)
        {
            base.AddObject("MacIps", macIp);
        }

        public void AddToTempReports(TempReport tempReport)
        {
            base.AddObject("TempReports", tempReport);
        }

        public void AddToDashboardGraphs(DashboardGraph dashboardGraph)
        {
            base.AddObject("DashboardGraphs", dashboardGraph);
        }

        public void AddToPortConnections(PortConnection portConnection)
        {
            base.AddObject("PortConnections", portConnection);
        }

        public void AddToCassettes(Cassette cassette)
        {
            base.AddObject("Cassettes", cassette);
        }

        public void AddToMPOes(MPO mPO)
        {
            base.AddObject("MPOes", mPO);
        }

        public void AddToTerminalEquipmentDatas(TerminalEquipmentData terminalEquipmentData)
        {
            base.AddObject("TerminalEquipmentDatas", terminalEquipmentData);
        }

        public void AddToAlarms(Alarm alarm)
        {
            base.AddObject("Alarms", alarm);
        }

        public void AddToStatusLogs(StatusLog statusLog)
        {
            base.AddObject("StatusLogs", statusLog);
        }

        public void AddToGraphConfigurations(GraphConfiguration graphConfiguration)
        {
            base.AddObject("GraphConfigurations", graphConfiguration);
        }

        public void AddToFloorChildrens(FloorChildren floorChildren)
        {
            base.AddObject("FloorChildrens", floorChildren);
        }

        public void AddToDashboardTemplates(DashboardTemplate dashboardTemplate)
        {
            base.AddObject("DashboardTemplates", dashboardTemplate);
        }

        public void AddToGraphConfigurationTemplates(GraphConfigurationTemplate graphConfigurationTemplate)
        {
            base.AddObject("GraphConfigurationTemplates", graphConfigurationTemplate);
        }

        public void AddToLocationDashboardTemplates(LocationDashboardTemplate locationDashboardTemplate)
        {
            base.AddObject("LocationDashboardTemplates", locationDashboardTemplate);
        }

        /// <summary>
        /// Every wrapper below calls a stored procedure imported into the model. A null argument
        /// becomes a typed parameter with no value, which is sent to the database as NULL. The int
        /// result is the number of rows affected as reported by the provider.
        /// </summary>
        public int Backup(string name, string path)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("name", name);
            }
            else
            {
                // The type must be given even without a value, so the provider can type the NULL.
                nameParameter = new ObjectParameter("name", typeof(string));
            }
    
            ObjectParameter pathParameter;
            if (path != null)
            {
                pathParameter = new ObjectParameter("path", path);
            }
            else
            {
                pathParameter = new ObjectParameter("path", typeof(string));
            }
    
            return base.ExecuteFunction("Backup", nameParameter, pathParameter);
        }
    
        /// <summary>
        /// Moves a location before a sibling under a new parent. The meaning of NULL for each
        /// argument is decided by the procedure.
        /// </summary>
        public int LocationMove(Nullable<int> locationID, Nullable<int> beforeLocationID, Nullable<int> newParentID)
        {
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            ObjectParameter beforeLocationIDParameter;
            if (beforeLocationID.HasValue)
            {
                beforeLocationIDParameter = new ObjectParameter("BeforeLocationID", beforeLocationID);
            }
            else
            {
                beforeLocationIDParameter = new ObjectParameter("BeforeLocationID", typeof(int));
            }
    
            ObjectParameter newParentIDParameter;
            if (newParentID.HasValue)
            {
                newParentIDParameter = new ObjectParameter("NewParentID", newParentID);
            }
            else
            {
                newParentIDParameter = new ObjectParameter("NewParentID", typeof(int));
            }
    
            return base.ExecuteFunction("LocationMove", locationIDParameter, beforeLocationIDParameter, newParentIDParameter);
        }
    
        public int LocationReparent(Nullable<int> locationID, Nullable<int> newParentID)
        {
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            ObjectParameter newParentIDParameter;
            if (newParentID.HasValue)
            {
                newParentIDParameter = new ObjectParameter("NewParentID", newParentID);
            }
            else
            {
                newParentIDParameter = new ObjectParameter("NewParentID", typeof(int));
            }
    
            return base.ExecuteFunction("LocationReparent", locationIDParameter, newParentIDParameter);
        }
    
        public int LocationSort(Nullable<int> parentId)
        {
            ObjectParameter parentIdParameter;
            if (parentId.HasValue)
            {
                parentIdParameter = new ObjectParameter("ParentId", parentId);
            }
            else
            {
                parentIdParameter = new ObjectParameter("ParentId", typeof(int));
            }
    
            return base.ExecuteFunction("LocationSort", parentIdParameter);
        }
    
        /// <summary>
        /// Returns a lazily read result, which can only be enumerated once and needs an open
        /// connection.
        /// </summary>
        public ObjectResult<string> PasswordGet(Nullable<int> userID)
        {
            ObjectParameter userIDParameter;
            if (userID.HasValue)
            {
                userIDParameter = new ObjectParameter("UserID", userID);
            }
            else
            {
                userIDParameter = new ObjectParameter("UserID", typeof(int));
            }
    
            return base.ExecuteFunction<string>("PasswordGet", userIDParameter);
        }
    
        public int PasswordSet(Nullable<int> userID, string password)
        {
            ObjectParameter userIDParameter;
            if (userID.HasValue)
            {
                userIDParameter = new ObjectParameter("UserID", userID);
            }
            else
            {
                userIDParameter = new ObjectParameter("UserID", typeof(int));
            }
    
            ObjectParameter passwordParameter;
            if (password != null)
            {
                passwordParameter = new ObjectParameter("Password", password);
            }
            else
            {
                passwordParameter = new ObjectParameter("Password", typeof(string));
            }
    
            return base.ExecuteFunction("PasswordSet", userIDParameter, passwordParameter);
        }
    
        public int AddressDelete(Nullable<int> addressID, Nullable<int> locationID)
        {
            ObjectParameter addressIDParameter;
            if (addressID.HasValue)
            {
                addressIDParameter = new ObjectParameter("AddressID", addressID);
            }
            else
            {
                addressIDParameter = new ObjectParameter("AddressID", typeof(int));
            }
    
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            return base.ExecuteFunction("AddressDelete", addressIDParameter, locationIDParameter);
        }
    
        /// <summary>
        /// Returns the procedure's single result column, which may be null.
        /// </summary>
        public ObjectResult<Nullable<int>> AddressInsert(Nullable<int> locationID, string country, Nullable<double> latitude, Nullable<double> longitude, string city, string state, string street, string number, string poBox, string zipCode)
        {
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            ObjectParameter countryParameter;
            if (country != null)
            {
                countryParameter = new ObjectParameter("Country", country);
            }
            else
            {
                countryParameter = new ObjectParameter("Country", typeof(string));
            }
    
            ObjectParameter latitudeParameter;
            if (latitude.HasValue)
            {
                latitudeParameter = new ObjectParameter("Latitude", latitude);
            }
            else
            {
                latitudeParameter = new ObjectParameter("Latitude", typeof(double));
            }
    
            ObjectParameter longitudeParameter;
            if (longitude.HasValue)
            {
                longitudeParameter = new ObjectParameter("Longitude", longitude);
            }
            else
            {
                longitudeParameter = new ObjectParameter("Longitude", typeof(double));
            }
    
            ObjectParameter cityParameter;
            if (city != null)
            {
                cityParameter = new ObjectParameter("City", city);
            }
            else
            {
                cityParameter = new ObjectParameter("City", typeof(string));
            }
    
            ObjectParameter stateParameter;
            if (state != null)
            {
                stateParameter = new ObjectParameter("State", state);
            }
            else
            {
                stateParameter = new ObjectParameter("State", typeof(string));
            }
    
            ObjectParameter streetParameter;
            if (street != null)
            {
                streetParameter = new ObjectParameter("Street", street);
            }
            else
            {
                streetParameter = new ObjectParameter("Street", typeof(string));
            }
    
            ObjectParameter numberParameter;
            if (number != null)
            {
                numberParameter = new ObjectParameter("Number", number);
            }
            else
            {
                numberParameter = new ObjectParameter("Number", typeof(string));
            }
    
            ObjectParameter poBoxParameter;
            if (poBox != null)
            {
                poBoxParameter = new ObjectParameter("PoBox", poBox);
            }
            else
            {
                poBoxParameter = new ObjectParameter("PoBox", typeof(string));
            }
    
            ObjectParameter zipCodeParameter;
            if (zipCode != null)
            {
                zipCodeParameter = new ObjectParameter("ZipCode", zipCode);
            }
            else
            {
                zipCodeParameter = new ObjectParameter("ZipCode", typeof(string));
            }
    
            // Parameter names must match the function import exactly. The order passed here does
            // not bind by position.
            return base.ExecuteFunction<Nullable<int>>("AddressInsert", locationIDParameter, countryParameter, latitudeParameter, longitudeParameter, cityParameter, stateParameter, streetParameter, numberParameter, poBoxParameter, zipCodeParameter);
        }
    
        public int AddressUpdate(Nullable<int> addressID, Nullable<int> locationID, string country, Nullable<double> latitude, Nullable<double> longitude, string city, string state, string street, string number, string poBox, string zipCode)
        {
            ObjectParameter addressIDParameter;
            if (addressID.HasValue)
            {
                addressIDParameter = new ObjectParameter("AddressID", addressID);
            }
            else
            {
                addressIDParameter = new ObjectParameter("AddressID", typeof(int));
            }
    
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            ObjectParameter countryParameter;
            if (country != null)
            {
                countryParameter = new ObjectParameter("Country", country);
            }
            else
            {
                countryParameter = new ObjectParameter("Country", typeof(string));
            }
    
            ObjectParameter latitudeParameter;
            if (latitude.HasValue)
            {
                latitudeParameter = new ObjectParameter("Latitude", latitude);
            }
            else
            {
                latitudeParameter = new ObjectParameter("Latitude", typeof(double));
            }
    
            ObjectParameter longitudeParameter;
            if (longitude.HasValue)
            {
                longitudeParameter = new ObjectParameter("Longitude", longitude);
            }
            else
            {
                longitudeParameter = new ObjectParameter("Longitude", typeof(double));
            }
    
            ObjectParameter cityParameter;
            if (city != null)
            {
                cityParameter = new ObjectParameter("City", city);
            }
            else
            {
                cityParameter = new ObjectParameter("City", typeof(string));
            }
    
            ObjectParameter stateParameter;
            if (state != null)
            {
                stateParameter = new ObjectParameter("State", state);
            }
            else
            {
                stateParameter = new ObjectParameter("State", typeof(string));
            }
    
            ObjectParameter streetParameter;
            if (street != null)
            {
                streetParameter = new ObjectParameter("Street", street);
            }
            else
            {
                streetParameter = new ObjectParameter("Street", typeof(string));
            }
    
            ObjectParameter numberParameter;
            if (number != null)
            {
                numberParameter = new ObjectParameter("Number", number);
            }
            else
            {
                numberParameter = new ObjectParameter("Number", typeof(string));
            }
    
            ObjectParameter poBoxParameter;
            if (poBox != null)
            {
                poBoxParameter = new ObjectParameter("PoBox", poBox);
            }
            else
            {
                poBoxParameter = new ObjectParameter("PoBox", typeof(string));
            }
    
            ObjectParameter zipCodeParameter;
            if (zipCode != null)
            {
                zipCodeParameter = new ObjectParameter("ZipCode", zipCode);
            }
            else
            {
                zipCodeParameter = new ObjectParameter("ZipCode", typeof(string));
            }
    
            return base.ExecuteFunction("AddressUpdate", addressIDParameter, locationIDParameter, countryParameter, latitudeParameter, longitudeParameter, cityParameter, stateParameter, streetParameter, numberParameter, poBoxParameter, zipCodeParameter);
        }
    
        public ObjectResult<Nullable<int>> LocationInsert(string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction<Nullable<int>>("LocationInsert", nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter);
        }
    
        public int LocationUpdate(Nullable<int> locationID, string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID)
        {
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("LocationUpdate", locationIDParameter, nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter);
        }
    
        /// <summary>
        /// Unlike the other inserts, this returns a short result.
        /// </summary>
        public ObjectResult<Nullable<short>> RackInsert(string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> numberOfU)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter numberOfUParameter;
            if (numberOfU.HasValue)
            {
                numberOfUParameter = new ObjectParameter("NumberOfU", numberOfU);
            }
            else
            {
                numberOfUParameter = new ObjectParameter("NumberOfU", typeof(int));
            }
    
            return base.ExecuteFunction<Nullable<short>>("RackInsert", nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, numberOfUParameter);
        }
    
        public int RackUpdate(Nullable<int> rackID, string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> numberOfU)
        {
            ObjectParameter rackIDParameter;
            if (rackID.HasValue)
            {
                rackIDParameter = new ObjectParameter("RackID", rackID);
            }
            else
            {
                rackIDParameter = new ObjectParameter("RackID", typeof(int));
            }
    
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter numberOfUParameter;
            if (numberOfU.HasValue)
            {
                numberOfUParameter = new ObjectParameter("NumberOfU", numberOfU);
            }
            else
            {
                numberOfUParameter = new ObjectParameter("NumberOfU", typeof(int));
            }
    
            return base.ExecuteFunction("RackUpdate", rackIDParameter, nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, numberOfUParameter);
        }
    
        public int DeviceDelete(Nullable<int> deviceID, Nullable<int> pictureID)
        {
            ObjectParameter deviceIDParameter;
            if (deviceID.HasValue)
            {
                deviceIDParameter = new ObjectParameter("DeviceID", deviceID);
            }
            else
            {
                deviceIDParameter = new ObjectParameter("DeviceID", typeof(int));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("DeviceDelete", deviceIDParameter, pictureIDParameter);
        }
    
        public int LocationDelete(Nullable<int> locationID, Nullable<int> pictureID)
        {
            ObjectParameter locationIDParameter;
            if (locationID.HasValue)
            {
                locationIDParameter = new ObjectParameter("LocationID", locationID);
            }
            else
            {
                locationIDParameter = new ObjectParameter("LocationID", typeof(int));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("LocationDelete", locationIDParameter, pictureIDParameter);
        }
    
        public int OutletDelete(Nullable<int> outletID, Nullable<int> pictureID)
        {
            ObjectParameter outletIDParameter;
            if (outletID.HasValue)
            {
                outletIDParameter = new ObjectParameter("OutletID", outletID);
            }
            else
            {
                outletIDParameter = new ObjectParameter("OutletID", typeof(int));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("OutletDelete", outletIDParameter, pictureIDParameter);
        }
    
        public int RackDelete(Nullable<int> rackID, Nullable<int> pictureID)
        {
            ObjectParameter rackIDParameter;
            if (rackID.HasValue)
            {
                rackIDParameter = new ObjectParameter("RackID", rackID);
            }
            else
            {
                rackIDParameter = new ObjectParameter("RackID", typeof(int));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("RackDelete", rackIDParameter, pictureIDParameter);
        }
    
        public ObjectResult<Nullable<int>> DeviceInsert(string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> deviceType, Nullable<int> numOfPorts, string manufacturer, string modelNumber, string serialNumber, Nullable<int> cableColor, Nullable<int> cableType, Nullable<double> cableLength, string assetTag)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter deviceTypeParameter;
            if (deviceType.HasValue)
            {
                deviceTypeParameter = new ObjectParameter("DeviceType", deviceType);
            }
            else
            {
                deviceTypeParameter = new ObjectParameter("DeviceType", typeof(int));
            }
    
            ObjectParameter numOfPortsParameter;
            if (numOfPorts.HasValue)
            {
                numOfPortsParameter = new ObjectParameter("NumOfPorts", numOfPorts);
            }
            else
            {
                numOfPortsParameter = new ObjectParameter("NumOfPorts", typeof(int));
            }
    
            ObjectParameter manufacturerParameter;
            if (manufacturer != null)
            {
                manufacturerParameter = new ObjectParameter("Manufacturer", manufacturer);
            }
            else
            {
                manufacturerParameter = new ObjectParameter("Manufacturer", typeof(string));
            }
    
            ObjectParameter modelNumberParameter;
            if (modelNumber != null)
            {
                modelNumberParameter = new ObjectParameter("ModelNumber", modelNumber);
            }
            else
            {
                modelNumberParameter = new ObjectParameter("ModelNumber", typeof(string));
            }
    
            ObjectParameter serialNumberParameter;
            if (serialNumber != null)
            {
                serialNumberParameter = new ObjectParameter("SerialNumber", serialNumber);
            }
            else
            {
                serialNumberParameter = new ObjectParameter("SerialNumber", typeof(string));
            }
    
            ObjectParameter cableColorParameter;
            if (cableColor.HasValue)
            {
                cableColorParameter = new ObjectParameter("CableColor", cableColor);
            }
            else
            {
                cableColorParameter = new ObjectParameter("CableColor", typeof(int));
            }
    
            ObjectParameter cableTypeParameter;
            if (cableType.HasValue)
            {
                cableTypeParameter = new ObjectParameter("CableType", cableType);
            }
            else
            {
                cableTypeParameter = new ObjectParameter("CableType", typeof(int));
            }
    
            ObjectParameter cableLengthParameter;
            if (cableLength.HasValue)
            {
                cableLengthParameter = new ObjectParameter("CableLength", cableLength);
            }
            else
            {
                cableLengthParameter = new ObjectParameter("CableLength", typeof(double));
            }
    
            ObjectParameter assetTagParameter;
            if (assetTag != null)
            {
                assetTagParameter = new ObjectParameter("AssetTag", assetTag);
            }
            else
            {
                assetTagParameter = new ObjectParameter("AssetTag", typeof(string));
            }
    
            return base.ExecuteFunction<Nullable<int>>("DeviceInsert", nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, deviceTypeParameter, numOfPortsParameter, manufacturerParameter, modelNumberParameter, serialNumberParameter, cableColorParameter, cableTypeParameter, cableLengthParameter, assetTagParameter);
        }
    
        /// <summary>
        /// The parameter name SequrityLevel is spelled as the function import expects. Correcting
        /// the spelling would break the binding.
        /// </summary>
        public ObjectResult<Nullable<int>> OutletInsert(string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> cableType, Nullable<int> cableColor, Nullable<double> cableLength, string description, Nullable<int> sequrityLevel, string markedNum)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter cableTypeParameter;
            if (cableType.HasValue)
            {
                cableTypeParameter = new ObjectParameter("CableType", cableType);
            }
            else
            {
                cableTypeParameter = new ObjectParameter("CableType", typeof(int));
            }
    
            ObjectParameter cableColorParameter;
            if (cableColor.HasValue)
            {
                cableColorParameter = new ObjectParameter("CableColor", cableColor);
            }
            else
            {
                cableColorParameter = new ObjectParameter("CableColor", typeof(int));
            }
    
            ObjectParameter cableLengthParameter;
            if (cableLength.HasValue)
            {
                cableLengthParameter = new ObjectParameter("CableLength", cableLength);
            }
            else
            {
                cableLengthParameter = new ObjectParameter("CableLength", typeof(double));
            }
    
            ObjectParameter descriptionParameter;
            if (description != null)
            {
                descriptionParameter = new ObjectParameter("Description", description);
            }
            else
            {
                descriptionParameter = new ObjectParameter("Description", typeof(string));
            }
    
            ObjectParameter sequrityLevelParameter;
            if (sequrityLevel.HasValue)
            {
                sequrityLevelParameter = new ObjectParameter("SequrityLevel", sequrityLevel);
            }
            else
            {
                sequrityLevelParameter = new ObjectParameter("SequrityLevel", typeof(int));
            }
    
            ObjectParameter markedNumParameter;
            if (markedNum != null)
            {
                markedNumParameter = new ObjectParameter("MarkedNum", markedNum);
            }
            else
            {
                markedNumParameter = new ObjectParameter("MarkedNum", typeof(string));
            }
    
            return base.ExecuteFunction<Nullable<int>>("OutletInsert", nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, cableTypeParameter, cableColorParameter, cableLengthParameter, descriptionParameter, sequrityLevelParameter, markedNumParameter);
        }
    
        public int OutletUpdate(Nullable<int> outletID, string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> cableType, Nullable<int> cableColor, Nullable<double> cableLength, string description, Nullable<int> sequrityLevel, string markedNum)
        {
            ObjectParameter outletIDParameter;
            if (outletID.HasValue)
            {
                outletIDParameter = new ObjectParameter("OutletID", outletID);
            }
            else
            {
                outletIDParameter = new ObjectParameter("OutletID", typeof(int));
            }
    
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter cableTypeParameter;
            if (cableType.HasValue)
            {
                cableTypeParameter = new ObjectParameter("CableType", cableType);
            }
            else
            {
                cableTypeParameter = new ObjectParameter("CableType", typeof(int));
            }
    
            ObjectParameter cableColorParameter;
            if (cableColor.HasValue)
            {
                cableColorParameter = new ObjectParameter("CableColor", cableColor);
            }
            else
            {
                cableColorParameter = new ObjectParameter("CableColor", typeof(int));
            }
    
            ObjectParameter cableLengthParameter;
            if (cableLength.HasValue)
            {
                cableLengthParameter = new ObjectParameter("CableLength", cableLength);
            }
            else
            {
                cableLengthParameter = new ObjectParameter("CableLength", typeof(double));
            }
    
            ObjectParameter descriptionParameter;
            if (description != null)
            {
                descriptionParameter = new ObjectParameter("Description", description);
            }
            else
            {
                descriptionParameter = new ObjectParameter("Description", typeof(string));
            }
    
            ObjectParameter sequrityLevelParameter;
            if (sequrityLevel.HasValue)
            {
                sequrityLevelParameter = new ObjectParameter("SequrityLevel", sequrityLevel);
            }
            else
            {
                sequrityLevelParameter = new ObjectParameter("SequrityLevel", typeof(int));
            }
    
            ObjectParameter markedNumParameter;
            if (markedNum != null)
            {
                markedNumParameter = new ObjectParameter("MarkedNum", markedNum);
            }
            else
            {
                markedNumParameter = new ObjectParameter("MarkedNum", typeof(string));
            }
    
            return base.ExecuteFunction("OutletUpdate", outletIDParameter, nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, cableTypeParameter, cableColorParameter, cableLengthParameter, descriptionParameter, sequrityLevelParameter, markedNumParameter);
        }
    
        public int DeviceUpdate(Nullable<int> deviceID, string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> deviceType, Nullable<int> numOfPorts, string manufacturer, string modelNumber, string serialNumber, Nullable<int> cableColor, Nullable<int> cableType, Nullable<double> cableLength, string assetTag)
        {
            ObjectParameter deviceIDParameter;
            if (deviceID.HasValue)
            {
                deviceIDParameter = new ObjectParameter("DeviceID", deviceID);
            }
            else
            {
                deviceIDParameter = new ObjectParameter("DeviceID", typeof(int));
            }
    
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter deviceTypeParameter;
            if (deviceType.HasValue)
            {
                deviceTypeParameter = new ObjectParameter("DeviceType", deviceType);
            }
            else
            {
                deviceTypeParameter = new ObjectParameter("DeviceType", typeof(int));
            }
    
            ObjectParameter numOfPortsParameter;
            if (numOfPorts.HasValue)
            {
                numOfPortsParameter = new ObjectParameter("NumOfPorts", numOfPorts);
            }
            else
            {
                numOfPortsParameter = new ObjectParameter("NumOfPorts", typeof(int));
            }
    
            ObjectParameter manufacturerParameter;
            if (manufacturer != null)
            {
                manufacturerParameter = new ObjectParameter("Manufacturer", manufacturer);
            }
            else
            {
                manufacturerParameter = new ObjectParameter("Manufacturer", typeof(string));
            }
    
            ObjectParameter modelNumberParameter;
            if (modelNumber != null)
            {
                modelNumberParameter = new ObjectParameter("ModelNumber", modelNumber);
            }
            else
            {
                modelNumberParameter = new ObjectParameter("ModelNumber", typeof(string));
            }
    
            ObjectParameter serialNumberParameter;
            if (serialNumber != null)
            {
                serialNumberParameter = new ObjectParameter("SerialNumber", serialNumber);
            }
            else
            {
                serialNumberParameter = new ObjectParameter("SerialNumber", typeof(string));
            }
    
            ObjectParameter cableColorParameter;
            if (cableColor.HasValue)
            {
                cableColorParameter = new ObjectParameter("CableColor", cableColor);
            }
            else
            {
                cableColorParameter = new ObjectParameter("CableColor", typeof(int));
            }
    
            ObjectParameter cableTypeParameter;
            if (cableType.HasValue)
            {
                cableTypeParameter = new ObjectParameter("CableType", cableType);
            }
            else
            {
                cableTypeParameter = new ObjectParameter("CableType", typeof(int));
            }
    
            ObjectParameter cableLengthParameter;
            if (cableLength.HasValue)
            {
                cableLengthParameter = new ObjectParameter("CableLength", cableLength);
            }
            else
            {
                cableLengthParameter = new ObjectParameter("CableLength", typeof(double));
            }
    
            ObjectParameter assetTagParameter;
            if (assetTag != null)
            {
                assetTagParameter = new ObjectParameter("AssetTag", assetTag);
            }
            else
            {
                assetTagParameter = new ObjectParameter("AssetTag", typeof(string));
            }
    
            return base.ExecuteFunction("DeviceUpdate", deviceIDParameter, nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, deviceTypeParameter, numOfPortsParameter, manufacturerParameter, modelNumberParameter, serialNumberParameter, cableColorParameter, cableTypeParameter, cableLengthParameter, assetTagParameter);
        }
    
        /// <summary>
        /// The license is returned as raw bytes.
        /// </summary>
        public ObjectResult<byte[]> LicenseGet(Nullable<int> id)
        {
            ObjectParameter idParameter;
            if (id.HasValue)
            {
                idParameter = new ObjectParameter("Id", id);
            }
            else
            {
                idParameter = new ObjectParameter("Id", typeof(int));
            }
    
            return base.ExecuteFunction<byte[]>("LicenseGet", idParameter);
        }
    
        public int LicenseSet(Nullable<int> id, byte[] license)
        {
            ObjectParameter idParameter;
            if (id.HasValue)
            {
                idParameter = new ObjectParameter("Id", id);
            }
            else
            {
                idParameter = new ObjectParameter("Id", typeof(int));
            }
    
            ObjectParameter licenseParameter;
            if (license != null)
            {
                licenseParameter = new ObjectParameter("License", license);
            }
            else
            {
                licenseParameter = new ObjectParameter("License", typeof(byte[]));
            }
    
            return base.ExecuteFunction("LicenseSet", idParameter, licenseParameter);
        }
    
        public int CollectHistoryData(Nullable<int> online, Nullable<int> offline)
        {
            ObjectParameter onlineParameter;
            if (online.HasValue)
            {
                onlineParameter = new ObjectParameter("Online", online);
            }
            else
            {
                onlineParameter = new ObjectParameter("Online", typeof(int));
            }
    
            ObjectParameter offlineParameter;
            if (offline.HasValue)
            {
                offlineParameter = new ObjectParameter("Offline", offline);
            }
            else
            {
                offlineParameter = new ObjectParameter("Offline", typeof(int));
            }
    
            return base.ExecuteFunction("CollectHistoryData", onlineParameter, offlineParameter);
        }
    
        public int CollectDashboardAlarms(Nullable<System.DateTime> timestamp)
        {
            ObjectParameter timestampParameter;
            if (timestamp.HasValue)
            {
                timestampParameter = new ObjectParameter("Timestamp", timestamp);
            }
            else
            {
                timestampParameter = new ObjectParameter("Timestamp", typeof(System.DateTime));
            }
    
            return base.ExecuteFunction("CollectDashboardAlarms", timestampParameter);
        }
    
        public ObjectResult<DataHistory> GetDataHistory(string objectType, string category1, string category2)
        {
            ObjectParameter objectTypeParameter;
            if (objectType != null)
            {
                objectTypeParameter = new ObjectParameter("ObjectType", objectType);
            }
            else
            {
                objectTypeParameter = new ObjectParameter("ObjectType", typeof(string));
            }
    
            ObjectParameter category1Parameter;
            if (category1 != null)
            {
                category1Parameter = new ObjectParameter("Category1", category1);
            }
            else
            {
                category1Parameter = new ObjectParameter("Category1", typeof(string));
            }
    
            ObjectParameter category2Parameter;
            if (category2 != null)
            {
                category2Parameter = new ObjectParameter("Category2", category2);
            }
            else
            {
                category2Parameter = new ObjectParameter("Category2", typeof(string));
            }
    
            return base.ExecuteFunction<DataHistory>("GetDataHistory", objectTypeParameter, category1Parameter, category2Parameter);
        }
    
        /// <summary>
        /// The MergeOption overloads control how returned entities merge with ones already tracked.
        /// The overloads without it use AppendOnly, so tracked instances keep their current values.
        /// </summary>
        public ObjectResult<DataHistory> GetDataHistory(string objectType, string category1, string category2, MergeOption mergeOption)
        {
            ObjectParameter objectTypeParameter;
            if (objectType != null)
            {
                objectTypeParameter = new ObjectParameter("ObjectType", objectType);
            }
            else
            {
                objectTypeParameter = new ObjectParameter("ObjectType", typeof(string));
            }
    
            ObjectParameter category1Parameter;
            if (category1 != null)
            {
                category1Parameter = new ObjectParameter("Category1", category1);
            }
            else
            {
                category1Parameter = new ObjectParameter("Category1", typeof(string));
            }
    
            ObjectParameter category2Parameter;
            if (category2 != null)
            {
                category2Parameter = new ObjectParameter("Category2", category2);
            }
            else
            {
                category2Parameter = new ObjectParameter("Category2", typeof(string));
            }
    
            return base.ExecuteFunction<DataHistory>("GetDataHistory", mergeOption, objectTypeParameter, category1Parameter, category2Parameter);
        }
    
        public int ClearHistory(Nullable<System.DateTime> timestamp)
        {
            ObjectParameter timestampParameter;
            if (timestamp.HasValue)
            {
                timestampParameter = new ObjectParameter("Timestamp", timestamp);
            }
            else
            {
                timestampParameter = new ObjectParameter("Timestamp", typeof(System.DateTime));
            }
    
            return base.ExecuteFunction("ClearHistory", timestampParameter);
        }
    
        public ObjectResult<Nullable<int>> AlarmsGetByScannerID(Nullable<int> scannerID)
        {
            ObjectParameter scannerIDParameter;
            if (scannerID.HasValue)
            {
                scannerIDParameter = new ObjectParameter("ScannerID", scannerID);
            }
            else
            {
                scannerIDParameter = new ObjectParameter("ScannerID", typeof(int));
            }
    
            return base.ExecuteFunction<Nullable<int>>("AlarmsGetByScannerID", scannerIDParameter);
        }
    
        public int AlarmsDeleteByScannerID(Nullable<int> scannerID)
        {
            ObjectParameter scannerIDParameter;
            if (scannerID.HasValue)
            {
                scannerIDParameter = new ObjectParameter("ScannerID", scannerID);
            }
            else
            {
                scannerIDParameter = new ObjectParameter("ScannerID", typeof(int));
            }
    
            return base.ExecuteFunction("AlarmsDeleteByScannerID", scannerIDParameter);
        }
    
        public int CommandsDeleteByScannerId(Nullable<int> scannerId)
        {
            ObjectParameter scannerIdParameter;
            if (scannerId.HasValue)
            {
                scannerIdParameter = new ObjectParameter("ScannerId", scannerId);
            }
            else
            {
                scannerIdParameter = new ObjectParameter("ScannerId", typeof(int));
            }
    
            return base.ExecuteFunction("CommandsDeleteByScannerId", scannerIdParameter);
        }
    
        public int CommandsDeleteByStatus(Nullable<int> status)
        {
            ObjectParameter statusParameter;
            if (status.HasValue)
            {
                statusParameter = new ObjectParameter("Status", status);
            }
            else
            {
                statusParameter = new ObjectParameter("Status", typeof(int));
            }
    
            return base.ExecuteFunction("CommandsDeleteByStatus", statusParameter);
        }
    
        public int DashboardAlarmsDeleteByStatus(Nullable<int> status)
        {
            ObjectParameter statusParameter;
            if (status.HasValue)
            {
                statusParameter = new ObjectParameter("Status", status);
            }
            else
            {
                statusParameter = new ObjectParameter("Status", typeof(int));
            }
    
            return base.ExecuteFunction("DashboardAlarmsDeleteByStatus", statusParameter);
        }
    
        public int ChangesDeleteByTimestamp(Nullable<System.DateTime> date)
        {
            ObjectParameter dateParameter;
            if (date.HasValue)
            {
                dateParameter = new ObjectParameter("Date", date);
            }
            else
            {
                dateParameter = new ObjectParameter("Date", typeof(System.DateTime));
            }
    
            return base.ExecuteFunction("ChangesDeleteByTimestamp", dateParameter);
        }
    
        public ObjectResult<AlarmsCleanupByScanner_Result> AlarmsCleanupByScanner(Nullable<int> totalNumOfAlarmPerScanner)
        {
            ObjectParameter totalNumOfAlarmPerScannerParameter;
            if (totalNumOfAlarmPerScanner.HasValue)
            {
                totalNumOfAlarmPerScannerParameter = new ObjectParameter("TotalNumOfAlarmPerScanner", totalNumOfAlarmPerScanner);
            }
            else
            {
                totalNumOfAlarmPerScannerParameter = new ObjectParameter("TotalNumOfAlarmPerScanner", typeof(int));
            }
    
            return base.ExecuteFunction<AlarmsCleanupByScanner_Result>("AlarmsCleanupByScanner", totalNumOfAlarmPerScannerParameter);
        }
    
        public ObjectResult<AlarmsCleanupByCategory_Result> AlarmsCleanupByCategory(Nullable<int> totalNumOfAlarmPerCategory)
        {
            ObjectParameter totalNumOfAlarmPerCategoryParameter;
            if (totalNumOfAlarmPerCategory.HasValue)
            {
                totalNumOfAlarmPerCategoryParameter = new ObjectParameter("TotalNumOfAlarmPerCategory", totalNumOfAlarmPerCategory);
            }
            else
            {
                totalNumOfAlarmPerCategoryParameter = new ObjectParameter("TotalNumOfAlarmPerCategory", typeof(int));
            }
    
            return base.ExecuteFunction<AlarmsCleanupByCategory_Result>("AlarmsCleanupByCategory", totalNumOfAlarmPerCategoryParameter);
        }
    
        public int WorkOrdersDeleteByScannerID(Nullable<int> scannerId)
        {
            ObjectParameter scannerIdParameter;
            if (scannerId.HasValue)
            {
                scannerIdParameter = new ObjectParameter("ScannerId", scannerId);
            }
            else
            {
                scannerIdParameter = new ObjectParameter("ScannerId", typeof(int));
            }
    
            return base.ExecuteFunction("WorkOrdersDeleteByScannerID", scannerIdParameter);
        }
    
        public int PanelUpdateVersion(Nullable<int> panelID, string panelVersion)
        {
            ObjectParameter panelIDParameter;
            if (panelID.HasValue)
            {
                panelIDParameter = new ObjectParameter("PanelID", panelID);
            }
            else
            {
                panelIDParameter = new ObjectParameter("PanelID", typeof(int));
            }
    
            ObjectParameter panelVersionParameter;
            if (panelVersion != null)
            {
                panelVersionParameter = new ObjectParameter("PanelVersion", panelVersion);
            }
            else
            {
                panelVersionParameter = new ObjectParameter("PanelVersion", typeof(string));
            }
    
            return base.ExecuteFunction("PanelUpdateVersion", panelIDParameter, panelVersionParameter);
        }
    
        public int UpdatePanelSwitchPortsChanges(Nullable<int> panelID)
        {
            ObjectParameter panelIDParameter;
            if (panelID.HasValue)
            {
                panelIDParameter = new ObjectParameter("PanelID", panelID);
            }
            else
            {
                panelIDParameter = new ObjectParameter("PanelID", typeof(int));
            }
    
            return base.ExecuteFunction("UpdatePanelSwitchPortsChanges", panelIDParameter);
        }
    
        public int ClearDataHistory()
        {
            return base.ExecuteFunction("ClearDataHistory");
        }
    
        public int PanelPortUpdatePortUse(Nullable<int> panelPortID, Nullable<bool> enablePortUse, Nullable<bool> isConnected)
        {
            ObjectParameter panelPortIDParameter;
            if (panelPortID.HasValue)
            {
                panelPortIDParameter = new ObjectParameter("PanelPortID", panelPortID);
            }
            else
            {
                panelPortIDParameter = new ObjectParameter("PanelPortID", typeof(int));
            }
    
            ObjectParameter enablePortUseParameter;
            if (enablePortUse.HasValue)
            {
                enablePortUseParameter = new ObjectParameter("EnablePortUse", enablePortUse);
            }
            else
            {
                enablePortUseParameter = new ObjectParameter("EnablePortUse", typeof(bool));
            }
    
            ObjectParameter isConnectedParameter;
            if (isConnected.HasValue)
            {
                isConnectedParameter = new ObjectParameter("IsConnected", isConnected);
            }
            else
            {
                isConnectedParameter = new ObjectParameter("IsConnected", typeof(bool));
            }
    
            return base.ExecuteFunction("PanelPortUpdatePortUse", panelPortIDParameter, enablePortUseParameter, isConnectedParameter);
        }
    
        /// <summary>
        /// Results are materialized as Scanner entities and tracked by this context.
        /// </summary>
        public ObjectResult<Scanner> GetScannerByPanelId(Nullable<int> panelId)
        {
            ObjectParameter panelIdParameter;
            if (panelId.HasValue)
            {
                // This parameter name is lower-case, matching the import. Parameter names may be
                // case-sensitive for the provider.
                panelIdParameter = new ObjectParameter("panelId", panelId);
            }
            else
            {
                panelIdParameter = new ObjectParameter("panelId", typeof(int));
            }
    
            return base.ExecuteFunction<Scanner>("GetScannerByPanelId", panelIdParameter);
        }
    
        public ObjectResult<Scanner> GetScannerByPanelId(Nullable<int> panelId, MergeOption mergeOption)
        {
            ObjectParameter panelIdParameter;
            if (panelId.HasValue)
            {
                panelIdParameter = new ObjectParameter("panelId", panelId);
            }
            else
            {
                panelIdParameter = new ObjectParameter("panelId", typeof(int));
            }
    
            return base.ExecuteFunction<Scanner>("GetScannerByPanelId", mergeOption, panelIdParameter);
        }
    
        /// <summary>
        /// Returns tracked Location entities under the parent, down to the given level.
        /// </summary>
        public ObjectResult<Location> GetLocationByParentID(Nullable<int> parentID, Nullable<int> level)
        {
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter levelParameter;
            if (level.HasValue)
            {
                levelParameter = new ObjectParameter("Level", level);
            }
            else
            {
                levelParameter = new ObjectParameter("Level", typeof(int));
            }
    
            return base.ExecuteFunction<Location>("GetLocationByParentID", parentIDParameter, levelParameter);
        }
    
        public ObjectResult<Location> GetLocationByParentID(Nullable<int> parentID, Nullable<int> level, MergeOption mergeOption)
        {
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter levelParameter;
            if (level.HasValue)
            {
                levelParameter = new ObjectParameter("Level", level);
            }
            else
            {
                levelParameter = new ObjectParameter("Level", typeof(int));
            }
    
            return base.ExecuteFunction<Location>("GetLocationByParentID", mergeOption, parentIDParameter, levelParameter);
        }
    
        public int FloorDelete(Nullable<int> floorID, Nullable<int> pictureID)
        {
            ObjectParameter floorIDParameter;
            if (floorID.HasValue)
            {
                floorIDParameter = new ObjectParameter("FloorID", floorID);
            }
            else
            {
                floorIDParameter = new ObjectParameter("FloorID", typeof(int));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("FloorDelete", floorIDParameter, pictureIDParameter);
        }
    
        public ObjectResult<Nullable<int>> FloorInsert(string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> position)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter positionParameter;
            if (position.HasValue)
            {
                positionParameter = new ObjectParameter("Position", position);
            }
            else
            {
                positionParameter = new ObjectParameter("Position", typeof(int));
            }
    
            return base.ExecuteFunction<Nullable<int>>("FloorInsert", nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, positionParameter);
        }
    
        public int FloorUpdate(Nullable<int> floorID, string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> position)
        {
            ObjectParameter floorIDParameter;
            if (floorID.HasValue)
            {
                floorIDParameter = new ObjectParameter("FloorID", floorID);
            }
            else
            {
                floorIDParameter = new ObjectParameter("FloorID", typeof(int));
            }
    
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter positionParameter;
            if (position.HasValue)
            {
                positionParameter = new ObjectParameter("Position", position);
            }
            else
            {
                positionParameter = new ObjectParameter("Position", typeof(int));
            }
    
            return base.ExecuteFunction("FloorUpdate", floorIDParameter, nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, positionParameter);
        }
    
        public int BuildingDelete(Nullable<int> buildingID, Nullable<int> pictureID)
        {
            ObjectParameter buildingIDParameter;
            if (buildingID.HasValue)
            {
                buildingIDParameter = new ObjectParameter("BuildingID", buildingID);
            }
            else
            {
                buildingIDParameter = new ObjectParameter("BuildingID", typeof(int));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            return base.ExecuteFunction("BuildingDelete", buildingIDParameter, pictureIDParameter);
        }
    
        public ObjectResult<Nullable<int>> BuildingInsert(string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> numOfFloors)
        {
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter numOfFloorsParameter;
            if (numOfFloors.HasValue)
            {
                numOfFloorsParameter = new ObjectParameter("NumOfFloors", numOfFloors);
            }
            else
            {
                numOfFloorsParameter = new ObjectParameter("NumOfFloors", typeof(int));
            }
    
            return base.ExecuteFunction<Nullable<int>>("BuildingInsert", nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, numOfFloorsParameter);
        }
    
        public int BuildingUpdate(Nullable<int> buildingID, string name, Nullable<int> parentID, Nullable<int> type, Nullable<int> sequentialNum, Nullable<double> x, Nullable<double> y, Nullable<int> pictureID, Nullable<int> numOfFloors)
        {
            ObjectParameter buildingIDParameter;
            if (buildingID.HasValue)
            {
                buildingIDParameter = new ObjectParameter("BuildingID", buildingID);
            }
            else
            {
                buildingIDParameter = new ObjectParameter("BuildingID", typeof(int));
            }
    
            ObjectParameter nameParameter;
            if (name != null)
            {
                nameParameter = new ObjectParameter("Name", name);
            }
            else
            {
                nameParameter = new ObjectParameter("Name", typeof(string));
            }
    
            ObjectParameter parentIDParameter;
            if (parentID.HasValue)
            {
                parentIDParameter = new ObjectParameter("ParentID", parentID);
            }
            else
            {
                parentIDParameter = new ObjectParameter("ParentID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("Type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("Type", typeof(int));
            }
    
            ObjectParameter sequentialNumParameter;
            if (sequentialNum.HasValue)
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", sequentialNum);
            }
            else
            {
                sequentialNumParameter = new ObjectParameter("SequentialNum", typeof(int));
            }
    
            ObjectParameter xParameter;
            if (x.HasValue)
            {
                xParameter = new ObjectParameter("X", x);
            }
            else
            {
                xParameter = new ObjectParameter("X", typeof(double));
            }
    
            ObjectParameter yParameter;
            if (y.HasValue)
            {
                yParameter = new ObjectParameter("Y", y);
            }
            else
            {
                yParameter = new ObjectParameter("Y", typeof(double));
            }
    
            ObjectParameter pictureIDParameter;
            if (pictureID.HasValue)
            {
                pictureIDParameter = new ObjectParameter("PictureID", pictureID);
            }
            else
            {
                pictureIDParameter = new ObjectParameter("PictureID", typeof(int));
            }
    
            ObjectParameter numOfFloorsParameter;
            if (numOfFloors.HasValue)
            {
                numOfFloorsParameter = new ObjectParameter("NumOfFloors", numOfFloors);
            }
            else
            {
                numOfFloorsParameter = new ObjectParameter("NumOfFloors", typeof(int));
            }
    
            return base.ExecuteFunction("BuildingUpdate", buildingIDParameter, nameParameter, parentIDParameter, typeParameter, sequentialNumParameter, xParameter, yParameter, pictureIDParameter, numOfFloorsParameter);
        }
    
        /// <summary>
        /// The _Result types are complex types, not entities, so they are not tracked.
        /// </summary>
        public ObjectResult<CollectDevicesByObjectId_Result> CollectDevicesByObjectId(Nullable<int> objectId)
        {
            ObjectParameter objectIdParameter;
            if (objectId.HasValue)
            {
                objectIdParameter = new ObjectParameter("objectId", objectId);
            }
            else
            {
                objectIdParameter = new ObjectParameter("objectId", typeof(int));
            }
    
            return base.ExecuteFunction<CollectDevicesByObjectId_Result>("CollectDevicesByObjectId", objectIdParameter);
        }
    
        public ObjectResult<CollectDataByObjectId_Result> CollectDataByObjectId(Nullable<int> objectId, string objectType, string category1, string category2)
        {
            ObjectParameter objectIdParameter;
            if (objectId.HasValue)
            {
                objectIdParameter = new ObjectParameter("objectId", objectId);
            }
            else
            {
                objectIdParameter = new ObjectParameter("objectId", typeof(int));
            }
    
            ObjectParameter objectTypeParameter;
            if (objectType != null)
            {
                objectTypeParameter = new ObjectParameter("objectType", objectType);
            }
            else
            {
                objectTypeParameter = new ObjectParameter("objectType", typeof(string));
            }
    
            ObjectParameter category1Parameter;
            if (category1 != null)
            {
                category1Parameter = new ObjectParameter("category1", category1);
            }
            else
            {
                category1Parameter = new ObjectParameter("category1", typeof(string));
            }
    
            ObjectParameter category2Parameter;
            if (category2 != null)
            {
                category2Parameter = new ObjectParameter("category2", category2);
            }
            else
            {
                category2Parameter = new ObjectParameter("category2", typeof(string));
            }
    
            return base.ExecuteFunction<CollectDataByObjectId_Result>("CollectDataByObjectId", objectIdParameter, objectTypeParameter, category1Parameter, category2Parameter);
        }
    
        public ObjectResult<GetDescendantsByIdAndType_Result> GetDescendantsByIdAndType(Nullable<int> ancestorID, Nullable<int> type)
        {
            ObjectParameter ancestorIDParameter;
            if (ancestorID.HasValue)
            {
                ancestorIDParameter = new ObjectParameter("AncestorID", ancestorID);
            }
            else
            {
                ancestorIDParameter = new ObjectParameter("AncestorID", typeof(int));
            }
    
            ObjectParameter typeParameter;
            if (type.HasValue)
            {
                typeParameter = new ObjectParameter("type", type);
            }
            else
            {
                typeParameter = new ObjectParameter("type", typeof(int));
            }
    
            return base.ExecuteFunction<GetDescendantsByIdAndType_Result>("GetDescendantsByIdAndType", ancestorIDParameter, typeParameter);
        }
    }
}
