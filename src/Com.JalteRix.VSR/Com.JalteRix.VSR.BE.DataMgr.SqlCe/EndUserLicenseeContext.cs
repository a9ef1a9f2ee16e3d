/*
 * Defines a licensee entity and an Entity Framework context for a SQL Server Compact database. The
 * entity has expression builders that match rows whose Item equals the instance's Item, ignoring
 * case. SqlCeDbConfiguration registers the SQL CE provider and chooses a database initializer by
 * looking for a substring in a connection string it keeps in static fields. The ActionReport
 * initializer renames legacy tables and creates any that are missing. It then writes schema
 * version rows and runs itself again when the error handler reports that it recovered.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServerCompact;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Linq.Expressions;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.BE.DataMgr.Base;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.DataMgr.SqlCe {
    public class EndUserLicensee {
        public int Id { get; set; }
        public string Item { get; set; }
        public bool Enabled { get; set; }
        public byte EnabledCounter { get; set; }
        public DateTime Created { get; set; }
        public DateTime? Disabled { get; set; }

        /// <summary>
        /// Builds the same test as ItemEquals by hand. For each row p it checks that p.Item is a
        /// string, compares this.Item with it ignoring case, and tests for 0. For example, Item
        /// "ABC" matches a row with "abc". When this Item is null, the returned predicate matches
        /// no row.
        /// </summary>
        public Expression<Func<EndUserLicensee, bool>> ItemEquals1() {

            if (Item != null) {
                var p1 = Expression.Parameter(typeof(EndUserLicensee), "p");
                var e1 = Expression.Lambda<Func<EndUserLicensee, bool>>(
                        Expression.Condition
                        (
                            Expression.TypeIs(Expression.Property(p1, typeof(EndUserLicensee).GetMethod("get_Item")), typeof(string)),
                            Expression.Equal
                            (
                              Expression.Call(null, typeof(string).GetMethod("Compare", new Type[] { typeof(string), typeof(string), typeof(bool) }), Expression.Property(Expression.Constant(this), typeof(EndUserLicensee).GetMethod("get_Item")), Expression.Property(p1, typeof(EndUserLicensee).GetMethod("get_Item")), Expression.Constant(true)),
                              Expression.Constant(0)
                            ),
                            Expression.Constant(false)
                        ),
                    p1);
                return e1;
            }
            return p => false;
        }

        public Expression<Func<EndUserLicensee, bool>> ItemEquals() {
            // The lambda captures this, so Item is read when the expression is evaluated or
            // translated, not when it is built.
            return x => string.Compare(this.Item, x.Item, true) == 0;
        }

        public Expression<Func<EndUserLicensee, bool>> IsEnabled() {
            // Same case-insensitive Item match, but only rows with Enabled set pass.
            return x => (string.Compare(this.Item, x.Item, true) == 0 && x.Enabled);
        }

        public Expression<Func<EndUserLicensee, bool>> IsDisabled() {
            // Same case-insensitive Item match, but only rows with Enabled cleared pass.
            return x => (string.Compare(this.Item, x.Item, true) == 0 && x.Enabled == false);
        }

    }

    /// <summary>
    /// The attribute makes Entity Framework load SqlCeDbConfiguration, through its parameterless
    /// constructor, when this context is first used.
    /// </summary>
    [DbConfigurationType(typeof(SqlCeDbConfiguration))]
    class EndUserLicenseeContext : DbContext {
        internal EndUserLicenseeContext(string connectionString) : base(connectionString) { }
        internal EndUserLicenseeContext(System.Data.Entity.Core.EntityClient.EntityConnection connection, bool contextOwnsConnection = false) : base(connection, contextOwnsConnection) { }

        /// <summary>
        /// Creates the table with raw SQL and adds the primary key only after the CREATE statement
        /// has run. The columns mirror the EndUserLicensee properties, and any SQL error surfaces
        /// as an exception from ToList.
        /// </summary>
        internal bool CreateEndUserLicenseeSet() {
            string q = @"CREATE TABLE [EndUserLicenseeSet]([Id] int IDENTITY(1,1) NOT NULL,[Item] nvarchar(4000)  NOT NULL,[Enabled] bit  NOT NULL,[EnabledCounter] tinyint  NOT NULL,[Created] datetime  NOT NULL,[Disabled] datetime  NULL);";
            var r = this.Database.SqlQuery<List<EndUserLicensee>>(q).ToList();
            if (r != null) {
                q = @"ALTER TABLE [EndUserLicenseeSet] ADD CONSTRAINT [PK_EndUserLicenseeSet] PRIMARY KEY([Id]);";
                var r2 = this.Database.SqlQuery<List<EndUserLicensee>>(q).ToList();
                if (r2 != null) return true;
            }
            return false;
        }

        /// <summary>
        /// Reads the connection string named EndUserLicenseeContext from the application
        /// configuration.
        /// </summary>
        public EndUserLicenseeContext() : base("name=EndUserLicenseeContext") { }

        protected override void OnModelCreating(DbModelBuilder modelBuilder) {
            // Throwing here means the context works only with a model supplied through EDMX
            // metadata, not one built by Code First.
            throw new UnintentionalCodeFirstException();
        }

        public virtual DbSet<EndUserLicensee> EndUserLicenseeSet { get; set; }
    }

    class EndUserLicenseeDBInitializer : IDatabaseInitializer<EndUserLicenseeContext> {
        /// <summary>
        /// An empty body means Entity Framework neither creates nor validates this database.
        /// </summary>
        public void InitializeDatabase(EndUserLicenseeContext context) {
        }
    }



    //**** SqlCeDbConfiguration

    public class SqlCeDbConfiguration : DbConfiguration {

        /// <summary>
        /// These fields are static so that the parameterless constructor reapplies the values last
        /// passed to the two-argument one. With both left empty, neither initializer branch below
        /// matches.
        /// </summary>
        static string DatabaseDirectory = "";
        static string BaseConnectionString = "";

        public SqlCeDbConfiguration() : this(DatabaseDirectory, BaseConnectionString) { }
        public SqlCeDbConfiguration(string databaseDirectory, string baseConnectionString) {
            DatabaseDirectory = databaseDirectory;
            BaseConnectionString = baseConnectionString;
            SetProviderServices("System.Data.SqlServerCe.4.0", System.Data.Entity.SqlServerCompact.SqlCeProviderServices.Instance);
            // ActionReport is tested first, so a connection string containing both names gets the
            // ActionReport initializer.
            if (BaseConnectionString.Contains("ActionReport")) {
                SetDatabaseInitializer(new ActionReportDBInitializer(Com.JalteRix.VSR.Base.Settings.AppStrings.DBVersion));
            } else if (BaseConnectionString.Contains("EndUserLicensee")) {
                SetDatabaseInitializer(new EndUserLicenseeDBInitializer());
            }
        }
    }

    class ActionReportDBInitializer : IDatabaseInitializer<ActionReportEntities> {

        private readonly int _version;

        /// <summary>
        /// Shared by all instances and may be null, which is why calls to it use the
        /// null-conditional operator.
        /// </summary>
        public static Com.JalteRix.VSR.Base.Services.ServiceEventLogger EventLogger { get; set; }
        private readonly object _lockThis = new object();

        public ActionReportDBInitializer(int version) { _version = version; }

        /// <summary>
        /// sql is passed by ref so InitializeDatabase can log the statement that was being run when
        /// an exception occurred.
        /// </summary>
        private void InitDb(ActionReportEntities context, ref string sql) {

            sql = "SELECT name FROM sqlite_master WHERE type = 'table'";
            // SqlQuery results are deferred, so each Contains below runs the query again and sees
            // a table renamed just before it.
            var tableList = context.Database.SqlQuery<string>(sql);
            if (tableList != null) {
                // A table named after the entity type is renamed to the current name before the
                // existence check. The existing data is kept, and no new table is created.
                string tableName = typeof(BaseEntities_AppConfig).Name;
                if (tableList.Contains(tableName)) {
                    context.RenameTable(tableName, ActionReportEntities.AppConfigTable);
                }
                if (!tableList.Contains(ActionReportEntities.AppConfigTable)) {
                    context.CreateAppConfigTable();
                }
                tableName = typeof(BaseEntities_JobControl).Name;
                if (tableList.Contains(tableName)) {
                    context.RenameTable(tableName, ActionReportEntities.JobControlTable);
                }
                if (!tableList.Contains(ActionReportEntities.JobControlTable)) {
                    context.CreateJobControlTable();
                }
            } else {
                Com.JalteRix.Util.Logging.Log.ASR.ErrorFormat("Validate database schema failed. Tables not found. {0};", sql);
                Com.JalteRix.Util.Logging.Log.ASR.Info("Create tables...");
                context.CreateAppConfigTable();
                context.CreateJobControlTable();
            }

            // The schema version row is written on every initialization. The minimum version row
            // is added only when _version is at least DBMinVersion; for example, version 5 with
            // minimum 3 writes both rows.
            context.AddAppConfigRow(AppConfigHelper.APPCFG_TYPE_SCHEMAVERSION, AppConfigHelper.APPCFG_TYPE_SCHEMAVERSION, Com.JalteRix.VSR.Base.Settings.AppStrings.DBVersion.ToString(), null, "Initialize");
            if (_version >= Com.JalteRix.VSR.Base.Settings.AppStrings.DBMinVersion) {
                context.AddAppConfigRow(AppConfigHelper.APPCFG_TYPE_SCHEMAVERSIONMIN, AppConfigHelper.APPCFG_TYPE_SCHEMAVERSIONMIN, Com.JalteRix.VSR.Base.Settings.AppStrings.DBMinVersion.ToString(), null, "Initialize");
            }
        }

        public void InitializeDatabase(ActionReportEntities context) {
            string s = string.Empty;
            try {
                InitDb(context, ref s);
            } catch (Exception x) {
                // When HandleDbCeError returns true, the whole initialization is rerun by
                // recursion. Otherwise the error is logged with the last statement, reported to
                // EventLogger if one is set, and rethrown with its original stack.
                if (ActionReportMgr.HandleDbCeError(context, x)) {
                    InitializeDatabase(context);
                } else {
                    Com.JalteRix.Util.Logging.Log.ASR.ErrorFormat(x, "Validate database schema failed. Error at script execution: {0}", s);
                    EventLogger?.ELocalDatabaseError(x, "", string.Format("Validate database schema failed. Error at script execution: {0}", s));
                    throw;
                }
            }
        }
    }
}
