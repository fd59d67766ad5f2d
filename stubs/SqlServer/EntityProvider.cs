// Part of the SQL Server stand-in (SQL Server is replaced by PostgreSQL here): the legacy Entity Framework's
// "System.Data.SqlClient" provider. Mono's own SQL Server provider services write the T-SQL; the stand-in
// rewrites it and runs it on PostgreSQL.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.Common.CommandTrees;
using System.Data.Metadata.Edm;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

[assembly: System.Web.PreApplicationStartMethod(typeof(SqlServerStandIn.Registration), "Init")]

namespace SqlServerStandIn
{
    /// <summary>The provider factory registered as "System.Data.SqlClient".</summary>
    public sealed class StandInFactory : DbProviderFactory, IServiceProvider
    {
        /// <summary>The instance DbProviderFactories takes.</summary>
        public static readonly StandInFactory Instance = new StandInFactory();

        /// <summary>
        /// Only the connection, command, parameter and connection-string-builder factories are
        /// overridden. CreateDataAdapter and CreateCommandBuilder fall back to DbProviderFactory
        /// and give null, where SqlClientFactory returns a SqlDataAdapter and a SqlCommandBuilder.
        /// </summary>
        public override DbConnection CreateConnection()
        {
            return new StandInConnection();
        }

        public override DbCommand CreateCommand()
        {
            return new StandInCommand();
        }

        public override DbParameter CreateParameter()
        {
            return new StandInParameter();
        }

        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return new System.Data.SqlClient.SqlConnectionStringBuilder();
        }

        /// <summary>The legacy Entity Framework asks here for the provider services.</summary>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(DbProviderServices) ? StandInProviderServices.Instance : null;
        }
    }

    /// <summary>Provider services: SQL Server's manifest and T-SQL generation, run on PostgreSQL.</summary>
    public sealed class StandInProviderServices : DbProviderServices
    {
        public static readonly StandInProviderServices Instance = new StandInProviderServices();

        private readonly DbProviderServices m_sqlServer;

        private StandInProviderServices()
        {
            var type = typeof(System.Data.Objects.ObjectContext).Assembly.GetType("System.Data.SqlClient.SqlProviderServices", true);
            m_sqlServer = (DbProviderServices)type.GetProperty("SingletonInstance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).GetValue(null, null);
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var sql = (System.Data.SqlClient.SqlCommand)m_sqlServer.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            var command = new StandInCommand
            {
                CommandText = sql.CommandText,
                CommandType = sql.CommandType,
                ResultTypes = ResultTypes(commandTree)
            };
            foreach (System.Data.SqlClient.SqlParameter p in sql.Parameters)
            {
                // Only the name, SqlDbType, direction, size, nullability and value are copied, so
                // Precision, Scale and the other SqlParameter settings are dropped.
                // SqlProviderServices hands out its SqlCommand with all of them.
                command.Parameters.Add(new StandInParameter(p.ParameterName, p.SqlDbType)
                {
                    Direction = p.Direction,
                    Size = p.Size,
                    IsNullable = p.IsNullable,
                    Value = p.Value
                });
            }
            return new CommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is always "2008", and the connection is neither opened nor read.
            // SqlProviderServices instead asks the server for its version and gives "2000", "2005"
            // or "2008" to match it.
            return "2008";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return m_sqlServer.GetProviderManifest(manifestToken);
        }

        /// <summary>The CLR types of the columns EF reads back, so PostgreSQL's bigint COUNT reads as SQL Server's int.</summary>
        private static Type[] ResultTypes(DbCommandTree tree)
        {
            TypeUsage usage = null;
            if (tree is DbQueryCommandTree)
                usage = ((DbQueryCommandTree)tree).Query.ResultType;
            else if (tree is DbInsertCommandTree && ((DbInsertCommandTree)tree).Returning != null)
                usage = ((DbInsertCommandTree)tree).Returning.ResultType;
            else if (tree is DbUpdateCommandTree && ((DbUpdateCommandTree)tree).Returning != null)
                usage = ((DbUpdateCommandTree)tree).Returning.ResultType;
            else if (tree is DbFunctionCommandTree)
                usage = ((DbFunctionCommandTree)tree).ResultType;
            if (usage == null)
                return null;
            var edm = usage.EdmType;
            if (edm is CollectionType)
                edm = ((CollectionType)edm).TypeUsage.EdmType;
            if (edm is PrimitiveType)
                return new[] { ((PrimitiveType)edm).ClrEquivalentType };
            if (edm is RowType && !(tree is DbFunctionCommandTree))
                return ((RowType)edm).Properties.Select(p => p.TypeUsage.EdmType is PrimitiveType ? ((PrimitiveType)p.TypeUsage.EdmType).ClrEquivalentType : null).ToArray();
            return null;
        }

        private sealed class CommandDefinition : DbCommandDefinition
        {
            public CommandDefinition(DbCommand prototype) : base(prototype)
            {
            }
        }
    }

    /// <summary>Puts the stand-in in place of SQL Server; the web start calls Init before anything opens a database.</summary>
    public static class Registration
    {
        private static readonly object Lock = new object();
        private static bool s_done;
        private static Assembly[] s_resourceAssemblies;

        /// <summary>
        /// Answers the EF schema resources Mono's System.Data.Entity lacks and makes "System.Data.SqlClient"
        /// the stand-in in DbProviderFactories (a configured row can't replace the built-in one on Mono).
        /// </summary>
        public static void Init()
        {
            lock (Lock)
            {
                if (s_done)
                    return;
                AppDomain.CurrentDomain.ResourceResolve += ResolveResource;
                var table = (DataTable)typeof(DbProviderFactories)
                    .GetMethod("GetProviderTable", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
                var row = table.Rows.Cast<DataRow>().FirstOrDefault(r => (string)r["InvariantName"] == "System.Data.SqlClient");
                if (row == null)
                {
                    row = table.NewRow();
                    row["Name"] = "SqlClient Data Provider";
                    row["Description"] = ".Net Framework Data Provider for SqlServer";
                    row["InvariantName"] = "System.Data.SqlClient";
                    table.Rows.Add(row);
                }
                var column = table.Columns["AssemblyQualifiedName"];
                bool readOnly = column.ReadOnly;
                column.ReadOnly = false;
                row[column] = typeof(StandInFactory).AssemblyQualifiedName;
                column.ReadOnly = readOnly;
                s_done = true;
            }
        }

        private static Assembly ResolveResource(object sender, ResolveEventArgs args)
        {
            if (args.Name == null || !args.Name.StartsWith("System.Data.Resources.", StringComparison.Ordinal))
                return null;
            foreach (var assembly in ResourceAssemblies)
                if (assembly.GetManifestResourceInfo(args.Name) != null)
                    return new ResourceAssembly(assembly);
            return null;
        }

        /// <summary>EntityFramework.dll and EntityFramework.SqlServer.dll of EF 6.4.4, embedded in this assembly.</summary>
        private static Assembly[] ResourceAssemblies
        {
            get
            {
                if (s_resourceAssemblies == null)
                {
                    var own = typeof(Registration).Assembly;
                    s_resourceAssemblies = new[] { "EF6.EntityFramework.dll", "EF6.EntityFramework.SqlServer.dll" }
                        .Select(name =>
                        {
                            using (var stream = own.GetManifestResourceStream(name))
                            using (var copy = new MemoryStream())
                            {
                                stream.CopyTo(copy);
                                return Assembly.ReflectionOnlyLoad(copy.ToArray());
                            }
                        }).ToArray();
                }
                return s_resourceAssemblies;
            }
        }

        /// <summary>Hands out another assembly's resources; the SQL Server manifest without hierarchyid, which Mono's EF rejects.</summary>
        private sealed class ResourceAssembly : Assembly
        {
            private readonly Assembly m_source;

            public ResourceAssembly(Assembly source)
            {
                m_source = source;
            }

            public override string[] GetManifestResourceNames()
            {
                return m_source.GetManifestResourceNames();
            }

            public override ManifestResourceInfo GetManifestResourceInfo(string resourceName)
            {
                return m_source.GetManifestResourceInfo(resourceName);
            }

            public override Stream GetManifestResourceStream(string name)
            {
                var stream = m_source.GetManifestResourceStream(name);
                if (stream == null || !name.EndsWith("ProviderManifest.xml", StringComparison.Ordinal))
                    return stream;
                XDocument manifest;
                using (stream)
                    manifest = XDocument.Load(stream);
                manifest.Descendants()
                    .Where(e => (e.Name.LocalName == "Type" && string.Equals((string)e.Attribute("Name"), "hierarchyid", StringComparison.OrdinalIgnoreCase))
                             || (e.Name.LocalName == "Function" && e.DescendantsAndSelf().Attributes().Any(a => string.Equals(a.Value, "hierarchyid", StringComparison.OrdinalIgnoreCase))))
                    .ToList().ForEach(e => e.Remove());
                return new MemoryStream(Encoding.UTF8.GetBytes(manifest.ToString()));
            }

            public override Stream GetManifestResourceStream(Type type, string name)
            {
                return GetManifestResourceStream((type != null ? type.Namespace + "." : "") + name);
            }
        }
    }
}
