// Stand-in of SQL Server Compact 4.0's EF6 provider (System.Data.Entity.SqlServerCompact.SqlCeProviderServices), and of
// SQL Server for the report export: both hand on to SQLite (System.Data.SQLite 2.0.4 over the native e_sqlite3, with the
// EF6 provider services of System.Data.SQLite.EF6 1.0.115.5). A database is an SQLite file named by "Data Source".
// What 1.0.115.5 needs against 2.0.x, all here:
//  - its provider manifest calls SQLiteConnection.ParseConnectionString(string, bool, bool), which 2.0.x lacks, so the
//    manifest is built here from the provider's own manifest XML;
//  - its SQL generator emits last_rows_affected() (SQLite.Interop only), which is sent as changes();
//  - the provider factories and services are registered under the provider names that the metadata and connection
//    strings use: System.Data.SQLite, System.Data.SQLite.EF6, System.Data.SqlServerCe.4.0 and System.Data.SqlClient.
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;

namespace System.Data.Entity.SqlServerCompact
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        private static readonly string[] _Names = { "System.Data.SQLite", "System.Data.SQLite.EF6", "System.Data.SqlServerCe.4.0", "System.Data.SqlClient" };
        private static readonly DbProviderServices _Inner =
            (DbProviderServices)((IServiceProvider)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        static SqlCeProviderServices()
        {
            DbInterception.Add(new ChangesInterceptor());
            DbConfiguration.Loaded += (sender, e) =>
            {
                foreach (var name in _Names)
                {
                    e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderServices>(Instance, name), true);
                    e.AddDependencyResolver(new SingletonDependencyResolver<DbProviderFactory>(SQLiteFactory.Instance, name), true);
                }
                e.AddDependencyResolver(new SingletonDependencyResolver<IProviderInvariantName>(new InvariantName(), SQLiteFactory.Instance), true);
            };
        }

        private SqlCeProviderServices()
        {
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            return _Inner.CreateCommandDefinition(providerManifest, commandTree);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "data source=:memory:";
        }

        /// <summary>The provider's manifest with its default options (ISO8601 dates, binary GUIDs), built without parsing the token.</summary>
        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            var type = _Inner.GetType().Assembly.GetType("System.Data.SQLite.EF6.SQLiteProviderManifest");
            var manifest = RuntimeHelpers.GetUninitializedObject(type);
            var xml = (XmlReader)type.GetMethod("GetProviderManifest", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            typeof(DbXmlEnabledProviderManifest).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(XmlReader) }, null)
                .Invoke(manifest, new object[] { xml });
            type.GetField("_dateTimeFormat", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manifest, SQLiteDateFormats.ISO8601);
            type.GetField("_dateTimeKind", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manifest, DateTimeKind.Unspecified);
            type.GetField("_binaryGuid", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manifest, true);
            return (DbProviderManifest)manifest;
        }

        /// <summary>An SQLite database exists when its file does (opening a connection creates it).</summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return File.Exists(new SQLiteConnectionStringBuilder(connection.ConnectionString).DataSource);
        }

        private sealed class InvariantName : IProviderInvariantName
        {
            public string Name { get { return "System.Data.SQLite.EF6"; } }
        }

        /// <summary>Sends the generator's last_rows_affected() as SQLite's changes().</summary>
        private sealed class ChangesInterceptor : DbCommandInterceptor
        {
            public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
            {
                command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            }
        }
    }
}
