/*
 * Runs the post-copy part of a setup package: Commit reads the setup parameters into fields that
 * the helpers share, then patches Configuration.xml, the site's web.config and static front-end
 * files. It runs a bundled SNMP proxy setup when its services are absent, builds a database on the
 * local SQL Server Express instance from embedded scripts, writes the chosen culture, trims help
 * folders and adjusts the IIS default application pool. Install, Rollback and Uninstall only defer
 * to the base class. The helpers read _targetDir, _targetVirtDir, _targetSite and _dbName, so they
 * only work after Commit has filled those fields.
 */
using System;
using System.ComponentModel;
using System.Configuration.Install;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using System.Data.SqlClient;
using Microsoft.SqlServer.Management.Smo;
using System.Reflection;
using System.Xml.Linq;
using System.Collections.Generic;
using System.ServiceProcess;
using System.Security.AccessControl;
using System.Web; 
using System.Web.Configuration;  
using System.Configuration;
using System.Linq;
using System.DirectoryServices;
using System.Threading;
using System.Text.RegularExpressions;

using System.Globalization;
using System.Runtime.InteropServices;
namespace SQLDataInstaller
{
    [RunInstaller(true)]
    public class DataInstaller : Installer
    {
        /// <summary>
        /// Filled from the targetdir, targetvdir and targetsite parameters in Commit; no helper
        /// sets them itself.
        /// </summary>
        string _targetDir;
        string _targetVirtDir;
        string _targetSite;
        private const string _discoveryInstall = "snmp_proxy_windows_1_0_5_4";
        /// <summary>
        /// Matched by substring against installed service names; the proxy setup is skipped only
        /// when both this and _snmpTrapService are found.
        /// </summary>
        private const string _discoveryService = "SNMP Proxy Service";
        private const string _snmpTrapService = "Northbound Interface Service";
        private IContainer components;
        public DataInstaller()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Starts as "DB" but Commit overwrites it with the dbName parameter before anything reads
        /// it.
        /// </summary>
        string _dbName = "DB";
        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Install(System.Collections.IDictionary stateSaver)
        {
            // Nothing is done here beyond the base step; the work is deferred to Commit, when the
            // installed files already exist under the target directory.
            base.Install(stateSaver);
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Commit(System.Collections.IDictionary savedState)
        {
            base.Commit(savedState);
            
            // These fields must be set first, because every helper called below reads them.
            _dbName = Context.Parameters["dbName"];
            _targetDir = Context.Parameters["targetdir"];
            _targetVirtDir = Context.Parameters["targetvdir"];
            _targetSite = Context.Parameters["targetsite"];

            // The database name is pasted into SQL scripts, so only plain identifier characters are accepted
            if (!string.IsNullOrEmpty(_dbName) && !Regex.IsMatch(_dbName, @"^[A-Za-z0-9_]+$"))
                throw new ArgumentException("Invalid database name", "dbName");
         
            // Change the XML file
            ChangeConfigurationXMLFile();

            // Change Web Connection String
            ChangeWebConfigFile("WebEntities", _dbName);

            // Change Base Href
            SetBaseHref("index.html");
            SetBaseHref("runtime.js");
            SetBaseHref("main.js");

            // Install SNMP Discovery
            InstallDiscovery();

            // Generate the Database
            string sql = GetSql("DbCreate.sql");
            // Every "###" in the script becomes the database name, e.g. "MyDb"; the regex check
            // above limits that pasted text to letters, digits and underscores.
            sql = sql.Replace("###", _dbName);

            // Runs in master because the target database does not exist yet; each following script
            // connects to _dbName, so this step must come first.
            ExecuteSql("master", sql);
            
            // Create the database user
            sql = GetSql("UserCreate.sql");
            ExecuteSql(_dbName, sql);

            // Create the database schema
            sql = GetSql("SchemaCreate.sql");
            ExecuteSql(_dbName, sql);

            // Update the database
            sql = GetSql("UpdateDB.sql");
            ExecuteSql(_dbName, sql);

            // Fill initial data
            sql = GetSql("InsertData.sql");
            ExecuteSql(_dbName, sql);

            // Create stored procedures
            sql = GetSql("SPCreate.sql");
            ExecuteSql(_dbName, sql);

            // Create functions
            sql = GetSql("FuncCreate.sql");
            ExecuteSql(_dbName, sql);
            
            // Unlisted names leave "en"; e.g. "Polish" gives "pl". A missing parameter is null,
            // which is not "", so "en" is still written to the file.
            string culture = Context.Parameters["culture"];
            string defaultLang = "en";
            if (culture != "")
            {
                if (culture == "Czech")
                    defaultLang = "cs";
                if (culture == "Russian")
                    defaultLang = "ru";
                if (culture == "Polish")
                    defaultLang = "pl";
                if (culture == "Chinese-Traditional")
                    defaultLang = "zh-Hant";
                if (culture == "Chinese-Simplified")
                    defaultLang = "zh-Hans";
                if (culture == "Turkish")
                    defaultLang = "tr";
                // Reloads the file that ChangeConfigurationXMLFile already saved, so DBName,
                // ServerName and ADGroup are kept when Culture is added.
                string configFilePath = Path.Combine(_targetDir, "Configuration.xml");
                XElement xEle = XElement.Load(configFilePath);
                xEle.SetElementValue("Culture", defaultLang);
                xEle.Save(configFilePath);
            }
           
            // The language only matters inside InstallHelp when neither help checkbox was ticked.
            InstallHelp(defaultLang);
            AddFolders();

            ConfigAppPool(); 
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Rollback(System.Collections.IDictionary savedState)
        {
            base.Rollback(savedState);
        }


        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand)]
        public override void Uninstall(System.Collections.IDictionary savedState)
        {
            base.Uninstall(savedState);
        } 

        /// <summary>
        /// Loads Configuration.xml, sets DBName and two brand-based values, and saves it to the
        /// same path. With brand "Blue", ServerName becomes "Blue Server" and ADGroup "BlueUsers".
        /// </summary>
        private void ChangeConfigurationXMLFile()
        {
            // Modify the DBName in the Configuration.xml and the ActiveDirectory Group field
            XElement xEle = XElement.Load(Path.Combine(_targetDir, "Configuration.xml"));
            xEle.SetElementValue("DBName", _dbName);
            string brand = Context.Parameters["brand"];
            xEle.SetElementValue("ServerName", brand + " Server");
            xEle.SetElementValue("ADGroup", brand + "Users");

            string configFilePath = Path.Combine(_targetDir, "Configuration.xml");
            xEle.Save(configFilePath);

            // If we are in Windows Vista+, we need to set the security information
            if (Environment.OSVersion.Version.Major >= 6)
            {
                FileInfo fileInfo = new FileInfo(configFilePath);
                FileSecurity fileSecurity = fileInfo.GetAccessControl();
                fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                            @"NT AUTHORITY\NETWORK SERVICE",
                            FileSystemRights.Modify,
                            AccessControlType.Allow
                    )
                );
                fileInfo.SetAccessControl(fileSecurity);
            }
        } 

        /// <summary>
        /// Runs the bundled setup program only when IfDiscoveryExists does not find both services.
        /// Commit is blocked while the setup runs, polling once a second until the process exits. A
        /// failure to start it is wrapped and rethrown, which stops Commit before the database is
        /// created.
        /// </summary>
        private void InstallDiscovery()
        {
            if (!IfDiscoveryExists())
            {
                try
                {
                    Process p = new Process();
                    p.StartInfo.FileName = Path.Combine(_targetDir, "Discovery", "snmp_proxy_windows_1_0_5_4.exe");
                    p.Start();
                    while (!p.HasExited)
                        Thread.Sleep(1000);
                }
                catch (Exception ex)
                {
                    throw new Exception("Install Discovery failed", ex);
                }
            }
        }

        /// <summary>
        /// Returns true as soon as both name fragments have been seen, possibly on different
        /// services. Because Contains is used, any service whose name includes the text counts.
        /// </summary>
        private bool IfDiscoveryExists()
        {
            ServiceController[] services = ServiceController.GetServices();
            bool _discoveryExists = false;
            bool _snmpTrapExists = false;
            foreach (ServiceController service in services)
            {
                if (service.ServiceName.Contains(_discoveryService))
                    _discoveryExists = true;
                if (service.ServiceName.Contains(_snmpTrapService))
                    _snmpTrapExists = true;
                if (_discoveryExists && _snmpTrapExists)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Creates Backup and Help under the target directory; folders that already exist are left
        /// untouched.
        /// </summary>
        private void AddFolders()
        {
            string backupFolderPath = Path.Combine(_targetDir, "Backup");
            if (!Directory.Exists(backupFolderPath))
                Directory.CreateDirectory(backupFolderPath);

            string helpFolderPath = Path.Combine(_targetDir, "Help");
            if (!Directory.Exists(helpFolderPath))
                Directory.CreateDirectory(helpFolderPath);
        }
         
        /// <summary>
        /// A site path such as "/LM/W3SVC/1" is trimmed to "W3SVC/1", and the trimmed value stays
        /// in the shared field. The ADSI entry's ServerComment, the site's display name, is then
        /// used to open the web.config of the virtual directory. Any error is shown in a message
        /// box and not rethrown, so Commit continues.
        /// </summary>
        public void ChangeWebConfigFile(string sectionName, string newDbName)
        {
            try
            {
                if (_targetSite.StartsWith("/LM/")) 
                    _targetSite = _targetSite.Substring(4); 

                DirectoryEntry iis = new DirectoryEntry("IIS://LocalHost/" + _targetSite);
                string serverComment = iis.Properties["ServerComment"].Value.ToString();
                System.Configuration.Configuration cfg = WebConfigurationManager.OpenWebConfiguration("/" + _targetVirtDir, serverComment);  
                
                ConnectionStringSettings connectionString = cfg.ConnectionStrings.ConnectionStrings[sectionName];
            
                // For "Data Source=.;Initial Catalog=Old;Integrated Security=True", start is the
                // index after "initial catalog=" and end is the index of ";integrated", so the
                // slice is "Old". If ";integrated" is absent, end is -1, Substring throws, and the
                // message box reports it.
                int dbNameStartIdx = connectionString.ConnectionString.ToLower(new CultureInfo("en")).IndexOf("initial catalog=") + "Initial Catalog=".Length;
                int dbNameEndIdx = connectionString.ConnectionString.ToLower(new CultureInfo("en")).IndexOf(";integrated");
                string oldDbName = connectionString.ConnectionString.Substring(dbNameStartIdx, dbNameEndIdx - dbNameStartIdx);
                // Only the catalog value between the two markers is swapped for the new name.
                string newConnectionString = connectionString.ConnectionString.Substring(0, dbNameStartIdx) + newDbName + connectionString.ConnectionString.Substring(dbNameEndIdx);
                connectionString.ConnectionString = newConnectionString;
                // The edited entry is removed and added back under the same name before Save
                // writes the file.
                cfg.ConnectionStrings.ConnectionStrings.Remove(sectionName);
                cfg.ConnectionStrings.ConnectionStrings.Add(connectionString);
                cfg.Save();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message); 
            }
        }

        /// <summary>
        /// Prunes the help_en and help_tr folders beside the installer assembly. If neither box is
        /// ticked, only the default language's folder is kept: "tr" keeps help_tr, and any other
        /// language keeps help_en. Otherwise each unticked folder is deleted, e.g. enChecked=1 and
        /// trChecked=0 removes help_tr. With both ticked, nothing is removed.
        /// </summary>
        private void InstallHelp(string defaultLang)
        {
            bool enChecked = Context.Parameters["enChecked"] == "1";
            bool trChecked = Context.Parameters["trChecked"] == "1";

            string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
            string enHelpPath = Path.Combine(assemblyPath, "help_en");
            string trHelpPath = Path.Combine(assemblyPath, "help_tr");

            if (!enChecked && !trChecked)
            {
                if (defaultLang == "tr")
                {
                    if (Directory.Exists(enHelpPath))
                        Directory.Delete(enHelpPath, true);
                }
                else  
                {
                    if (Directory.Exists(trHelpPath))
                        Directory.Delete(trHelpPath, true);
                } 
                return;
            }

            if (!enChecked)
            {
                if (Directory.Exists(enHelpPath))
                    Directory.Delete(enHelpPath, true);
            }
            if (!trChecked)
            {
                if (Directory.Exists(trHelpPath))
                    Directory.Delete(trHelpPath, true);
            }
        }
        
        /// <summary>
        /// On Vista or later, finds the pool named DefaultAppPool among the IIS application pools.
        /// It sets that pool's runtime to v4.0 and its identity type to 2, then commits; other
        /// pools are not changed.
        /// </summary>
        public void ConfigAppPool()
        {
            if (Environment.OSVersion.Version.Major >= 6)
            {
                DirectoryEntry root = new DirectoryEntry("IIS://localhost/w3svc/AppPools");
                foreach (DirectoryEntry dChild in root.Children)
                {
                    if (dChild.Name == "DefaultAppPool")
                    {
                        dChild.Properties["ManagedRuntimeVersion"][0] = "v4.0";
                        dChild.Properties["AppPoolIdentityType"][0] = 2;
                        dChild.CommitChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Grants NETWORK SERVICE Modify on Configuration.xml, like the rule at the end of
        /// ChangeConfigurationXMLFile, but with container and object inheritance and InheritOnly
        /// propagation.
        /// </summary>
        private void NetworkServiceAllowModify()
        {
            FileInfo fileInfo = new FileInfo(Path.Combine(_targetDir, "Configuration.xml"));
            FileSecurity fileSecurity = fileInfo.GetAccessControl();
            fileSecurity.AddAccessRule(
                    new FileSystemAccessRule(
                                    @"NT AUTHORITY\NETWORK SERVICE",
                                    FileSystemRights.Modify,
                                    InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit,
                                    PropagationFlags.InheritOnly,
                                    AccessControlType.Allow
                    )
            );
            fileInfo.SetAccessControl(fileSecurity);
        }

        /// <summary>
        /// Restores DB.bak from the assembly folder into a database named "Web" on the local
        /// SQLEXPRESS instance, replacing any existing one. The logical files Web and Web_Log are
        /// moved to web.mdf and web.ldf in the master database's folder.
        /// </summary>
        private void CreateDatabase()
        {
            string dbFilePath = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), "DB.bak");

            Server myServer = new Server(@".\SQLEXPRESS");

            // Restore to server
            Microsoft.SqlServer.Management.Smo.Restore res = new Microsoft.SqlServer.Management.Smo.Restore();
            res.Database = "Web";
            res.Action = RestoreActionType.Database;
            BackupDeviceItem bdi = new BackupDeviceItem(dbFilePath, DeviceType.File);
            res.Devices.Add(bdi);
            res.ReplaceDatabase = true;
            res.RelocateFiles.Add(new RelocateFile("Web", Path.Combine(myServer.MasterDBPath, "web.mdf")));
            res.RelocateFiles.Add(new RelocateFile("Web_Log", Path.Combine(myServer.MasterDBPath, "web.ldf")));
            res.SqlRestore(myServer);
        }

        /// <summary>
        /// Looks up sp_msforeachtable case-insensitively in the named database and returns its name
        /// as stored. It returns an empty string when the database or the procedure is not found.
        /// </summary>
        public string GetStoredProcedureName(string dbName)
        {
            Server myServer = new Server(@".\SQLEXPRESS");
            string sys_procName = "sp_msforeachtable";
            Database db = myServer.Databases[dbName];

            if (db != null)
            {
                foreach (StoredProcedure sp in db.StoredProcedures)
                {
                    if (sp.Name.ToLower() == sys_procName)
                        return sp.Name;
                }
            }
            return string.Empty;
        }

        /// <summary>
        /// The resource name is the assembly name plus ".Resources." plus the script, e.g.
        /// "A.Resources.DbCreate.sql" for an assembly named A. A missing resource makes the
        /// StreamReader constructor throw; the error is shown and rethrown, which stops Commit.
        /// </summary>
        public string GetSql(string scriptName)
        {
            try
            {
                Assembly _assembly = Assembly.GetExecutingAssembly();
                StreamReader _textStreamReader = new StreamReader(_assembly.GetManifestResourceStream(_assembly.GetName().Name + ".Resources." + scriptName));
                return _textStreamReader.ReadToEnd();
            }
            catch (Exception e)
            {
                MessageBox.Show("In GetSQL: "+e.Message);
                throw e;
            }
        }


        /// <summary>
        /// Opens master on the local SQLEXPRESS instance with Windows authentication, then switches
        /// to the requested database, which must already exist. The whole script runs as one
        /// command with a 600-second timeout, and the connection is closed whether it succeeds or
        /// fails.
        /// </summary>
        public void ExecuteSql(string databaseName, string sqlString)
        {
            SqlConnection conn = new SqlConnection();
            SqlCommand cmd = new SqlCommand(sqlString, conn);
            conn.ConnectionString = @"Data Source=.\SQLEXPRESS;Initial Catalog=master;Integrated Security=True;MultipleActiveResultSets=True;";
            cmd.Connection.Open();
            cmd.Connection.ChangeDatabase(databaseName);            
            cmd.CommandTimeout = 600;
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                cmd.Connection.Close(); 
            }
        }

        /// <summary>
        /// Replaces each "tempPath" in static/&lt;fileName&gt; beside the assembly with the virtual
        /// directory plus "/static", e.g. "App" gives "App/static". The file is rewritten in place,
        /// so a later run finds no placeholder left. A missing file is skipped, and errors are only
        /// shown in a message box.
        /// </summary>
        private void SetBaseHref(string fileName)
        {
            try
            {
                string assemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                string staticfilePath = Path.Combine(assemblyPath, "static/" + fileName);
                if (!File.Exists(staticfilePath))
                    return;

                if (_targetSite.StartsWith("/LM/"))
                    _targetSite = _targetSite.Substring(4);
                string sourceFile = File.ReadAllText(staticfilePath);
                sourceFile = sourceFile.Replace("tempPath", _targetVirtDir + "/static");
                File.WriteAllText(staticfilePath, sourceFile);
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Disposes the component container created in InitializeComponent, then lets the base
        /// installer release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            components = new Container();
        }
    }
}
