// Stand-in for SQL Server Management Objects (SMO), part of the SQL Server stand-in: SQL Server is
// replaced by PostgreSQL here. It holds only the members SQLDataInstaller calls and does their work
// by sending the matching T-SQL through System.Data.SqlClient on the named server, as SMO does.
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;

namespace Microsoft.SqlServer.Management.Smo
{
    public enum RestoreActionType { Database, Files, Log }

    public enum DeviceType { LogicalDevice, Tape, File, Pipe, VirtualDevice, Url }

    /// <summary>A SQL Server instance, reached with Windows authentication.</summary>
    public class Server
    {
        public Server(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>Folder of the master database's data file.</summary>
        public string MasterDBPath
        {
            get
            {
                var files = Query("master", "SELECT physical_name FROM sys.master_files WHERE database_id = 1 AND file_id = 1");
                return files.Count == 0 ? "" : Path.GetDirectoryName(files[0]);
            }
        }

        public DatabaseCollection Databases
        {
            get { return new DatabaseCollection(this); }
        }

        internal List<string> Query(string database, string sql, params SqlParameter[] parameters)
        {
            var result = new List<string>();
            using (var conn = new SqlConnection("Data Source=" + Name + ";Initial Catalog=" + database + ";Integrated Security=True"))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                conn.Open();
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                        result.Add(Convert.ToString(reader[0]));
                }
            }
            return result;
        }

        internal void Execute(string sql, params SqlParameter[] parameters)
        {
            using (var conn = new SqlConnection("Data Source=" + Name + ";Initial Catalog=master;Integrated Security=True"))
            using (var cmd = new SqlCommand(sql, conn))
            {
                cmd.Parameters.AddRange(parameters);
                cmd.CommandTimeout = 600;
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }

    public class DatabaseCollection
    {
        private readonly Server m_server;

        internal DatabaseCollection(Server server)
        {
            m_server = server;
        }

        /// <summary>The database of that name, or null when the server has none.</summary>
        public Database this[string name]
        {
            get
            {
                var names = m_server.Query("master", "SELECT name FROM sys.databases WHERE name = @name", new SqlParameter("@name", name));
                return names.Count == 0 ? null : new Database(m_server, names[0]);
            }
        }
    }

    public class Database
    {
        private readonly Server m_server;

        internal Database(Server server, string name)
        {
            m_server = server;
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The database's stored procedures, the system ones included.</summary>
        public IEnumerable<StoredProcedure> StoredProcedures
        {
            get
            {
                foreach (string name in m_server.Query(Name, "SELECT name FROM sys.all_objects WHERE type = 'P'"))
                    yield return new StoredProcedure(name);
            }
        }
    }

    public class StoredProcedure
    {
        internal StoredProcedure(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class BackupDeviceItem
    {
        public BackupDeviceItem(string name, DeviceType deviceType)
        {
            Name = name;
            DeviceType = deviceType;
        }

        public string Name { get; private set; }
        public DeviceType DeviceType { get; private set; }
    }

    public class RelocateFile
    {
        public RelocateFile(string logicalFileName, string physicalFileName)
        {
            LogicalFileName = logicalFileName;
            PhysicalFileName = physicalFileName;
        }

        public string LogicalFileName { get; private set; }
        public string PhysicalFileName { get; private set; }
    }

    /// <summary>Restores a database from backup files (RESTORE DATABASE).</summary>
    public class Restore
    {
        public Restore()
        {
            Devices = new List<BackupDeviceItem>();
            RelocateFiles = new List<RelocateFile>();
        }

        public string Database { get; set; }
        public RestoreActionType Action { get; set; }
        public List<BackupDeviceItem> Devices { get; private set; }
        public bool ReplaceDatabase { get; set; }
        public List<RelocateFile> RelocateFiles { get; private set; }

        /// <summary>
        /// In this stub the Action property and each device's DeviceType are never read, so it
        /// always sends RESTORE DATABASE with every device written as DISK. SMO itself sends
        /// RESTORE LOG for a Log action, and names TAPE or URL devices for those device types.
        /// </summary>
        public void SqlRestore(Server server)
        {
            var parameters = new List<SqlParameter>();
            var from = new List<string>();
            foreach (var device in Devices)
            {
                from.Add("DISK = @d" + parameters.Count);
                parameters.Add(new SqlParameter("@d" + parameters.Count, device.Name));
            }
            var options = new List<string>();
            if (ReplaceDatabase)
                options.Add("REPLACE");
            foreach (var file in RelocateFiles)
            {
                options.Add("MOVE @m" + parameters.Count + " TO @m" + (parameters.Count + 1));
                parameters.Add(new SqlParameter("@m" + parameters.Count, file.LogicalFileName));
                parameters.Add(new SqlParameter("@m" + parameters.Count, file.PhysicalFileName));
            }
            string sql = "RESTORE DATABASE [" + Database.Replace("]", "]]") + "] FROM " + string.Join(", ", from)
                + (options.Count > 0 ? " WITH " + string.Join(", ", options) : "");
            server.Execute(sql, parameters.ToArray());
        }
    }
}
