using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data.SqlClient;
using System.Xml.Serialization;
using System.IO;
using System.Data.EntityClient;
using System.Data.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Threading;

using CommonServersLib.Translations;
using SQLDataInstaller;
using ServerLogic.Models;
using ServerLogic.Utility;
using ServerLogic.Security;

using CommonServersLib;
using ServerLogic.SiteLicenseService;
using ServerLogic.Managers;

namespace ServerLogic
{
    public class ConfigurationManager
    {
        private const string CONFIGURATION_FILE = "Configuration.xml";

        /// <summary>
        /// EEE Switch time before send Communication Failure alarm if no modbus response
        /// </summary>
        public const int COMM_FAIL = 60;
        
        private Configuration m_configuration;
        private AdInfo m_adInfo = new AdInfo();
        private DataInstaller m_sqlInstall = new DataInstaller();
        private static bool m_allowAlarms;//Used to block creating alarms when system installs or some other scenario
        private static object m_allowAlarmsLocker = new object();
        private static DateTime m_upTime;//Indicates when the server was restarted

        /// <summary>
        /// Gets the database name of the system
        /// </summary>
        public string DbName
        {
            get
            {
                return m_configuration.DbName;
            }
            set
            {
                m_configuration.DbName = value;
            }
        }

        /// <summary>
        /// Entity connection string
        /// </summary>
        public string EntityConnectionString;

        /// <summary>
        /// Connection string
        /// </summary>
        public string ConnectionString;

        /// <summary>
        /// Used to Write in log the trace or not
        /// </summary>
        public bool IsDebugLogEnabled;

        /// <summary>
        /// Gets current language culture to use in the system
        /// </summary>
        public string CurrentCulture
        {
            get
            {
                return m_configuration.Culture;
            }
            set
            {
                m_configuration.Culture = value;
            }
        }

        /// <summary>
        /// Indicates if the system can create alarms, active alarms and events
        /// </summary>
        public static bool AllowAlarms
        {
            get
            {
                lock (m_allowAlarmsLocker)
                {
                    return m_allowAlarms;
                }
            }
            set
            {
                lock (m_allowAlarmsLocker)
                {
                    m_allowAlarms = value;
                }
            }
        }

        /// <summary>
        /// Indicates when the server was restarted
        /// </summary>
        public static DateTime UpTime
        {
            get
            {
                return m_upTime;
            }
            set
            {
                m_upTime = value;
            }
        }

        private static ConfigurationManager m_Instanse = new ConfigurationManager();

        /// <summary>
        /// Use singleton to create the manager
        /// </summary>
        public static ConfigurationManager Instance
        {
            get { return m_Instanse; }
        }

        /// <summary>
        /// Private constructor
        /// </summary>
        private ConfigurationManager()
        {
            LoadAdGroupName();
        }

        /// <summary>
        /// Loads the configuration from the config file
        /// </summary>
        /// <returns></returns>
        public string LoadConfiguration()
        {
            m_configuration = new Configuration();

            Dictionary<string, string> list = ConfigWrapper.Instance.Read(new string[] {"ServerIP", "DBName", "ServerName", "ServerVersion", "SiteLicenseIP", "ServerWanName", "DebugLog", "Culture"});
            foreach (KeyValuePair<string, string> pair in list)
            {
                if (pair.Key == "ServerIP")
                    m_configuration.ServerIp = pair.Value;
                if (pair.Key == "DBName")
                    m_configuration.DbName = pair.Value;
                if (pair.Key == "ServerName")
                    m_configuration.ServerName = pair.Value;
                if (pair.Key == "ServerVersion")
                    m_configuration.ServerVersion = pair.Value;
                if (pair.Key == "SiteLicenseIP")
                    m_configuration.LicenseServerIP = pair.Value;
                if (pair.Key == "ServerWanName")
                    m_configuration.ServerWanName = pair.Value;
                if (pair.Key == "DebugLog")
                    IsDebugLogEnabled = Convert.ToBoolean(pair.Value);
                if (pair.Key == "Culture")
                    CurrentCulture = pair.Value;
            }
            
            BuildConnectionString(m_configuration.ServerIp, m_configuration.DbName);


            m_configuration.DbVersion = GetCurrentDbVersion();
            m_configuration.ScheduledBackup = BackupManager.Instance.GetScheduledBackup();
            return EntityConnectionString;
        }

        private void BuildConnectionString(string serverNameOrIP, string dbName)
        {
            string providerName = "System.Data.SqlClient";
            string serverName = serverNameOrIP;
            string databaseName = dbName;

            SqlConnectionStringBuilder sqlBuilder = new SqlConnectionStringBuilder();
            sqlBuilder.DataSource = serverName;
            sqlBuilder.InitialCatalog = databaseName;
            sqlBuilder.IntegratedSecurity = true;
            sqlBuilder.MultipleActiveResultSets = true;
            sqlBuilder.ConnectTimeout = 120;

            string providerString = sqlBuilder.ToString();

            EntityConnectionStringBuilder entityBuilder = new EntityConnectionStringBuilder();
            entityBuilder.Provider = providerName; // Set the provider name.
            entityBuilder.ProviderConnectionString = providerString; // Set the provider-specific connection string.
            entityBuilder.Metadata = @"res://*/Models.DatabaseModel.csdl|res://*/Models.DatabaseModel.ssdl|res://*/Models.DatabaseModel.msl"; // Set the Metadata location.

            //Create the connection strings
            ConnectionString = providerString;
            EntityConnectionString = entityBuilder.ToString();
        }

        private void LoadAdGroupName()
        {
            m_adInfo.AdGroupName = ConfigWrapper.Instance.Read("ADGroup");
        }

        /// <summary>
        /// Updates the Site License IP
        /// </summary>
        /// <param name="ip">New Server IP</param>
        public void UpdateSiteLicenseIP(string ip)
        {
            LicensingManager.Instance.RemoveAllPanelsFromSiteLicense();
            m_configuration.LicenseServerIP = ip;
            ConfigWrapper.Instance.Write("SiteLicenseIP", ip);
            LicensingManager.Instance.LoadSiteLicenseService();
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                ChangeMonitor.Instance.SetChange(entities, m_configuration, ChangeStatus.Update);
                entities.SaveChanges();
                LogManager.AddLog(Category.General, LogCategory.General, TranslationManager.GetLog("Log_ServerConfigurationUpdated"), UserManager.GetCurrentUser(entities), System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Updates the Server WAN Name - used for external communication 
        /// </summary>
        /// <param name="name">New Server Name</param>
        public void UpdateServerWanName(string name)
        {
            m_configuration.ServerWanName = name;
            ConfigWrapper.Instance.Write("ServerWanName", name);
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                ChangeMonitor.Instance.SetChange(entities, m_configuration, ChangeStatus.Update);
                entities.SaveChanges();
                LogManager.AddLog(Category.General, LogCategory.General, TranslationManager.GetLog("Log_ServerConfigurationUpdated"), UserManager.GetCurrentUser(entities), System.Diagnostics.TraceEventType.Information);
            }
        }

        /// <summary>
        /// Updates the database connection, so that all the system uses the new database name
        /// </summary>
        /// <param name="dbName">New database name</param>
        public void UpdateDatabaseName(string dbName)
        {
            LicensingManager.Instance.RemoveAllPanelsFromSiteLicense();
            m_configuration.DbName = dbName;
            ConfigWrapper.Instance.Write("DBName", dbName);

            //Build the connection strings with the new db name
            BuildConnectionString(m_configuration.ServerIp, m_configuration.DbName);

            if (LicensingManager.Instance.IsServerOnlineMode())
            {
                //Need to reload the scanners using the new database name
                ScannerManager.Instance.LoadScanners();

                //reload the scanners of the AutoDetection
                AutoDetectionManager.Instance.LoadScanners();
            }

            //Clear the ChannelManager's cached channels because it uses ids from the old database
            ChannelManager.Instance.ClearCachedChannels();

            //Reload the scheduler
            DiscoveryManager.Instance.StopScheduler();
            DiscoveryManager.Instance.ClearRequests();
            DiscoveryManager.Instance.StartScheduler(false);

            LicensingManager.Instance.LoadSiteLicenseService();
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                ChangeMonitor.Instance.SetChange(entities, m_configuration, ChangeStatus.Update);
                entities.SaveChanges();
            }
        }

        /// <summary>
        /// Get Current configuration state
        /// </summary>
        /// <returns></returns>
        public Configuration GetConfiguration()
        {
            LoadConfiguration();
            return m_configuration;
        }

        /// <summary>
        /// Truncate the database tables so they have no data
        /// </summary>
        /// <param name="dbName">Database name</param>
        public void TruncateDatabase(string dbName)
        {
            string sp = m_sqlInstall.GetStoredProcedureName(dbName);
            if (sp == string.Empty)
                sp = "sp_msforeachtable";

            string sqlTrunc = string.Format("EXEC {0} 'ALTER TABLE ? NOCHECK CONSTRAINT all' ", sp);
            m_sqlInstall.ExecuteSql(dbName, sqlTrunc);
            sqlTrunc = string.Format(" EXEC {0} 'DELETE FROM ?'", sp);
            m_sqlInstall.ExecuteSql(dbName, sqlTrunc);
            sqlTrunc = string.Format(" EXEC {0} 'ALTER TABLE ? WITH CHECK CHECK CONSTRAINT all'", sp);
            m_sqlInstall.ExecuteSql(dbName, sqlTrunc);

            //Insert the default values that are necessary inside the database
            sqlTrunc = m_sqlInstall.GetSql("InsertData.sql");
            m_sqlInstall.ExecuteSql(dbName, sqlTrunc);
        }
        /// <summary>
        /// this function update the server to work in 600MB maximum server memory
        /// </summary>
        public void UpdateServerMemory()
        {
            DataInstaller installer = new DataInstaller();
            installer.ExecuteSql(DbName,"EXEC sp_configure 'max server memory', 600; RECONFIGURE;");
            
        }

        /// <summary>
        /// Creates new database in the server
        /// </summary>
        /// <param name="dbName">New database name</param>
        public DbInfo CreateNewDatabase(string dbName)
        {
            //use the script of create db and replace the ### with the db name (a quoted identifier, so its quotes are doubled) and execute
            string script = m_sqlInstall.GetSql("DbCreate.sql").Replace("###", dbName.Replace("\"", "\"\""));
            m_sqlInstall.ExecuteSql("master", script);

            //create the tables in the database
            script = m_sqlInstall.GetSql("UserCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("SchemaCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("UpdateDB.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("InsertData.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("SPCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("FuncCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            return new DbInfo(dbName, GetDbVersion(dbName));
        }

        /// <summary>
        /// Deletes database from the server
        /// </summary>
        /// <param name="dbName">Name of the DB to remove</param>
        public void DeleteDatabase(string dbName)
        {
            string script = "DROP DATABASE [" + (dbName ?? string.Empty).Replace("]", "]]") + "]";

            //Clear all the pools because there are pools with the databases, and cannot delete it this way
            SqlConnection.ClearAllPools();

            //Delete the database
            m_sqlInstall.ExecuteSql("master", script);
        }

        /// <summary>
        /// Deletes all the rows of the table
        /// </summary>
        /// <param name="table">Name of the table</param>
        public void DeleteAllFromTable(string table)
        {
            string script = "DELETE FROM " + QuoteTableName(table);

            //Clear all the pools because there are pools with the databases, and cannot delete it this way
            SqlConnection.ClearAllPools();

            //Delete the rows of the table
            m_sqlInstall.ExecuteSql(DbName, script);
        }

        /// <summary>
        /// Quotes each part of a (schema qualified) table name
        /// </summary>
        /// <param name="table">Name of the table</param>
        /// <returns>Quoted table name</returns>
        private static string QuoteTableName(string table)
        {
            return string.Join(".", (table ?? string.Empty).Split('.')
                .Select(part => "[" + part.Trim().TrimStart('[').TrimEnd(']').Replace("]", "]]") + "]"));
        }

        /// <summary>
        /// Converts an old database into the new one. The old database must have the same major version
        /// </summary>
        /// <param name="dbName">Name of the DB to convert</param>
        public DbInfo ConvertDatabase(string dbName)
        {
            //Check the database version, only a database with the same major version can be converted
            string[] currDbVersionSplit = GetDbVersion(dbName).Split('.');
            string[] newDbVersionSplit = GetCurrentDbVersion().Split('.');
            if (currDbVersionSplit[0] == string.Empty || newDbVersionSplit[0] == string.Empty)
                return null;

            if (int.Parse(currDbVersionSplit[0]) != int.Parse(newDbVersionSplit[0]))
            {
                throw new InvalidOperationException(string.Format(TranslationManager.GetException("DB_CannotConvertOldVersions"), 
                            currDbVersionSplit[0], newDbVersionSplit[0]));
            }

            //create the tables in the database
            string script = m_sqlInstall.GetSql("UserCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("SchemaCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("UpdateDB.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            //Insert The Necessary Data in the Database (Users, roles, scheduled backup, etc)
            script = m_sqlInstall.GetSql("InsertData.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("SPCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            script = m_sqlInstall.GetSql("FuncCreate.sql");
            m_sqlInstall.ExecuteSql(dbName, script);

            return new DbInfo(dbName, GetDbVersion(dbName));
        }
        
        /// <summary>
        /// Gets the names of the databases inside the server
        /// </summary>
        /// <returns>List of the DB names</returns>
        public List<DbInfo> GetDatabases()
        {
            List<string> dbNames = new List<string>();
            List<DbInfo> dbInfos = new List<DbInfo>();

            string sql = "SELECT name FROM sys.databases";

            using (SqlConnection connection = new SqlConnection(string.Format("Data Source={0};Initial Catalog=master;Integrated Security=True;MultipleActiveResultSets=True;", m_configuration.ServerIp)))
            {
                SqlCommand cmd = new SqlCommand(sql, connection);
                cmd.Connection.Open();
                SqlDataReader reader = cmd.ExecuteReader();
                try
                {
                    while (reader.Read())
                    {
                        if (reader["Name"].ToString() != "master" && reader["Name"].ToString() != "tempdb" && 
                            reader["Name"].ToString() != "model" && reader["Name"].ToString() != "msdb")
                            dbNames.Add((string) reader["Name"]);
                    }
                }
                finally
                {
                    reader.Close();
                    cmd.Connection.Close();
                }
            }

            foreach (string db in dbNames)
            {
                //First try get the db version of the current databases
                string version = GetDbVersion(db);
                if (version != "")
                {
                    DbInfo info = new DbInfo(db, version);
                    dbInfos.Add(info);
                }
                else
                {
                    //Check if its an old version db
                    version = GetOldDbVersion(db);
                    if (version != "")
                    {
                        DbInfo info = new DbInfo(db, version);
                        dbInfos.Add(info);
                    }
                }
            }

            return dbInfos.OrderBy(db => db.Name).ToList();
        }

        /// <summary>
        /// Gets the DB Version of the database return "" if the database is invalid
        /// </summary>
        /// <param name="db">Name of the Database</param>
        /// <returns>If the database is valid return db version else return ""</returns>
        public string GetDbVersion(string db)
        {
            string sql = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[General]') "
                        + "AND type in (N'U')) SELECT DBVersion FROM General Order by DBVersion Desc";

            using (SqlConnection connection = new SqlConnection(string.Format("Data Source={0};Initial Catalog={1};Integrated Security=True;MultipleActiveResultSets=True;", m_configuration.ServerIp, db)))
            {
                SqlCommand cmd = new SqlCommand(sql, connection);
                SqlDataReader reader = null;
                try
                {
                    cmd.Connection.Open();
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        return reader["DBVersion"].ToString();
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                    return "";
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    cmd.Connection.Close();
                }
            }

            return "";
        }

        private string GetOldDbVersion(string db)
        {
            string sql = "IF  EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'[dbo].[TDatabaseVersion]') "
                        + "AND type in (N'U')) SELECT VersionNum FROM TDatabaseVersion Order by VersionNum Desc";

            using (SqlConnection connection = new SqlConnection(string.Format("Data Source={0};Initial Catalog={1};Integrated Security=True;", m_configuration.ServerIp, db)))
            {
                SqlCommand cmd = new SqlCommand(sql, connection);
                SqlDataReader reader = null; 
                try
                {
                    cmd.Connection.Open();
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                    {
                        return reader["VersionNum"].ToString() == "1.1" ? "1.1" : "";
                    }
                }
                catch (Exception e)
                {
                    LogDebug.Write(ConfigurationManager.Instance.IsDebugLogEnabled, e);
                    return "";
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                    cmd.Connection.Close();
                }
            }

            return "";
        }

        /// <summary>
        /// Gets database version we currently use
        /// </summary>
        /// <returns>Current database version</returns>
        public string GetCurrentDbVersion()
        {
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                General general = entities.General.OrderByDescending(g => g.Id).FirstOrDefault();
                if (general != null)
                    return general.DBVersion;

                return "";
            }
        }
        

        /// <summary>
        /// Sets the culture of the given thread to the server language culture
        /// </summary>
        /// <param name="thread">Thread of the given user</param>
        public void SetCulture(Thread thread)
        {
            if (CurrentCulture != null)
            {
                thread.CurrentCulture = new System.Globalization.CultureInfo(CurrentCulture);
                thread.CurrentUICulture = new System.Globalization.CultureInfo(CurrentCulture);
            }
        }

        /// <summary>
        /// Changes the culture of the server for a new one
        /// </summary>
        /// <param name="culture">New culture for the server</param>
        public void ChangeCulture(string culture)
        {
            ConfigWrapper.Instance.Write("Culture", culture);
            CurrentCulture = culture;
            //Save the change in the database
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                ChangeMonitor.Instance.SetChange(entities, m_configuration, ChangeStatus.Update);
                entities.SaveChanges();
                LogManager.AddLog(Category.General, LogCategory.General, TranslationManager.GetLog("Log_ServerConfigurationUpdated"), UserManager.GetCurrentUser(entities), System.Diagnostics.TraceEventType.Information);
            }
        }
        
        /// <summary>
        /// Sets the Active Directory Group
        /// </summary>
        /// <param name="groupName">Name of the group</param>
        public void SetADGroup(string groupName)
        {
            m_adInfo.AdGroupName = groupName;
            ConfigWrapper.Instance.Write("ADGroup", groupName);
            using (WebEntityWrapper ctx = new WebEntityWrapper())
            {
                WebEntities entities = ctx.Context;
                ChangeMonitor.Instance.SetChange(entities, m_adInfo, ChangeStatus.Update);
                entities.SaveChanges();
                LogManager.AddLog(Category.General, LogCategory.General, TranslationManager.GetLog("Log_AdGroupUpdated"), UserManager.GetCurrentUser(entities), System.Diagnostics.TraceEventType.Information);
            }
        }
        /// <summary>
        /// Gest the Active Directory group name
        /// </summary>
        /// <returns>AD group name</returns>
        public string GetADGroup()
        {
            return ConfigWrapper.Instance.Read("ADGroup");
        }

        public AdInfo GetAdInfo()
        {
            return m_adInfo;
        }
    }

    /// <summary>
    /// All the databases installed in the server with their db versions
    /// (This uses when you go to config page and see what databases there are in the server)
    /// </summary>
    [DataContract]
    public class DbInfo
    {
        [DataMember]
        public string Name;
        [DataMember]
        public string Version;

        public DbInfo() {}

        public DbInfo(string name, string version)
        {
            Name = name;
            Version = version;
        }
    }

    /// <summary>
    /// Wrapper of the configuration
    /// </summary>
    [DataContract]
    public class Configuration : EntityObject
    {
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string ServerIp{get; set;}
        [DataMember]
        public string ServerName { get; set; }
        [DataMember]
        public string DbName { get; set; }
        [DataMember]
        public string ServerVersion { get; set; }
        [DataMember]
        public string DbVersion { get; set; }
        [DataMember]
        public string LicenseServerIP { get; set; }
        [DataMember]
        public string ServerWanName { get; set; }
        [DataMember]
        public string Culture { get; set; }
        [DataMember]
        public ScheduledBackup ScheduledBackup { get; set; }

        public DateTime Timestamp { get; set; }

        public Configuration()
        {
            this.Id = 1;
        }

        public static Configuration GetConfiguration(int id, WebEntities context)
        {
            return ConfigurationManager.Instance.GetConfiguration();
        }
    }

    [DataContract]
    public class AdInfo : EntityObject
    {
        public AdInfo()
        {
            this.Id = 1;
        }

        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string AdGroupName { get; set; }

        public DateTime Timestamp { get; set; }

        public static AdInfo GetAdGroupName(int id, WebEntities context)
        {
            return ConfigurationManager.Instance.GetAdInfo();
        }
    }
}
