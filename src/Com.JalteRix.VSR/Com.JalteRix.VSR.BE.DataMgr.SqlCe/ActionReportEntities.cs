/*
 * Extends the shared ActionReportEntities context with raw SQL for building and changing the
 * schema. Table and column names are not typed into the SQL. They are read once, at type
 * initialization, from entity and set properties through PropertyMapper, so renaming a mapped
 * property also changes the emitted DDL. CreateAppConfigTable creates the config table and then
 * calls AddAppConfigRow to seed the two schema-version rows. That insert first runs a SELECT
 * against the new table, so the table must exist before it. AddColumn and RenameTable change an
 * existing schema, and InsertNullable renders single values as SQL literals.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.BE.DataMgr.Base;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Linq;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.ModelData.Contracts;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.VSR.Base.Services.Helper;

namespace Com.JalteRix.VSR.BE.DataMgr.SqlCe
{
    /// <summary>
    /// Entity Framework context for the SQL Server Compact database
    /// </summary>
    [DbConfigurationType(typeof(SqlCeDbConfiguration))]
    public class ActionReportEntities : Com.JalteRix.VSR.BE.DataMgr.Base.ActionReportEntities
    {
        #region [ ---------- DB Table and Colum Names ---------- ]


        /// <summary>
        /// Table names are taken from this context's set properties. The table created by
        /// CreateJobControlTable or CreateAppConfigTable therefore carries the name PropertyMapper
        /// derives from that set property, not a separate literal.
        /// </summary>
        internal static readonly string AppConfigTable = PropertyMapper<ActionReportEntities>.PropertyName(x => x.BaseEntities_AppConfigSet);
        internal static readonly string JobControlTable = PropertyMapper<ActionReportEntities>.PropertyName(x => x.BaseEntities_JobControlSet);

        /// <summary>
        /// These eight names come from BaseEntities_AppConfig properties. CreateJobControlTable
        /// reuses Id, DisplayName, Comment, Created and LastChanged for its own columns, so
        /// renaming any of these properties renames the column in both tables.
        /// </summary>
        internal static readonly string IdColumn = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.Id);
        internal static readonly string CfgTypeColumn = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.CfgType);
        internal static readonly string CfgVal1Column = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.CfgValue1);
        internal static readonly string CfgVal2Column = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.CfgValue2);
        internal static readonly string ChangedColumn = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.LastChanged);
        internal static readonly string CreatedColumn = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.Created);
        internal static readonly string DspNameColumn = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.DisplayName);
        internal static readonly string CommentColumn = PropertyMapper<BaseEntities_AppConfig>.PropertyName(x => x.Comment);

        /// <summary>
        /// The JobControl names below feed only the column list in CreateJobControlTable within
        /// this class.
        /// </summary>
        internal static readonly string AsyncExecColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.AsyncExec);
        internal static readonly string InParamsColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.InParams);
        internal static readonly string InTargetColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.InTarget);
        internal static readonly string InUserColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.InUser);
        internal static readonly string IsErrorColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.IsError);
        internal static readonly string CtxtIdColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.MyContext_Id);
        internal static readonly string ScrProxyIdColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.MyScriptProxy_Id);
        internal static readonly string TargetIdColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.MyUsedTarget_Id);
        internal static readonly string CredIdColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.MyUsedUserCredentials_Id);
        internal static readonly string OutErrStrColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutErrorString);
        internal static readonly string OutMetaRepColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutMetaReport);
        internal static readonly string OutNumErrColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutNumErrors);
        internal static readonly string OutRepStrColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutReportString);
        internal static readonly string OutResMsgColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutResultMessage);
        internal static readonly string OutRuntimeColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutRuntime);
        internal static readonly string OutPsObjsColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutSerializedPSObjects);
        internal static readonly string OwnerColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.Owner);
        internal static readonly string ReasonColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.Reason);
        internal static readonly string RunFlagsColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.RunFlags);
        internal static readonly string StartUTCColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.StartUTC);
        internal static readonly string TagNamesColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.TagNames);
        internal static readonly string SRInstanceColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.SRInstance);
        internal static readonly string SourceIPColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.SourceIP);
        internal static readonly string MyQueryIdColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.MyQuery_Id);
        internal static readonly string MyOwnerIdColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.MyOwner_Id);
        internal static readonly string ExecutionSourceColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.ExecutionSource);
        internal static readonly string OutResultLinkColumn = PropertyMapper<BaseEntities_JobControl>.PropertyName(x => x.OutResultLink);
        #endregion [ ---------- DB Table and Colum Names ---------- ]

        #region [ ---------- Constructor ---------- ]
        /// <summary>
        /// Initializes a new instance of the ActionReportEntities class.
        /// </summary>
        public ActionReportEntities()
            : base("name=ActionReportEntities")
        {
        }

        /// <summary>
        /// The connection string is handed to the base context unchanged.
        /// </summary>
        public ActionReportEntities(string connectionString)
            : base(connectionString)
        {
        }
        /// <summary>
        /// With contextOwnsConnection left at false, disposing this context does not dispose the
        /// passed connection, so the caller still owns its lifetime.
        /// </summary>
        public ActionReportEntities(System.Data.Entity.Core.EntityClient.EntityConnection connection, bool contextOwnsConnection = false)
            : base(connection, contextOwnsConnection)
        {

        }
        #endregion [ ---------- Constructor ---------- ]

        #region [ ---------- DDL Methods ---------- ]

        /// <summary>
        /// Add a new column
        /// </summary>
        /// <param name="table"></param>
        /// <param name="column"></param>
        /// <param name="sqlDataType"></param>
        /// <param name="isNullable"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        internal int AddColumn(string table, string column, string sqlDataType, bool isNullable = true, object defaultValue = null)
        {
            // Table, column and type are inserted as given, without brackets, so the caller
            // supplies any quoting. For example, AddColumn("T", "C", "int", false, 0) builds
            // "ALTER TABLE T ADD C int NOT NULL DEFAULT '0'".
            var sqlCmd = string.Format("ALTER TABLE {0} ADD {1} {2}", table, column, sqlDataType);
            // Only the appending and executing steps sit inside the try. Whatever text sqlCmd
            // holds when an error occurs goes into the wrapping exception message.
            try
            {

                if (isNullable)
                {
                    sqlCmd = string.Format("{0} NULL", sqlCmd);
                }
                else
                {
                    sqlCmd = string.Format("{0} NOT NULL", sqlCmd);
                }

                // A null defaultValue means no DEFAULT clause, whatever isNullable is.
                if (defaultValue != null)
                {
                    // String defaults get the N prefix and have each single quote doubled, so
                    // O'Neil becomes N'O''Neil'. Other values go through ToString and are quoted
                    // without the prefix.
                    if (defaultValue is string)
                    {
                        sqlCmd = string.Format("{0} DEFAULT N'{1}'", sqlCmd, defaultValue.ToString().Replace("'", "''"));
                    }
                    else
                    {
                        sqlCmd = string.Format("{0} DEFAULT '{1}'", sqlCmd, defaultValue.ToString().Replace("'", "''"));
                    }
                }

                this.Database.ExecuteSqlCommand(sqlCmd);
                // The returned count comes from SaveChanges, not from the ALTER statement. It
                // reflects tracked changes pending on this context, and is zero when none are
                // pending.
                int res = this.SaveChanges();
                // The log line is written only after both the command and SaveChanges succeed.
                Log.ASR.InfoFormat("Add column '{0}' to TABLE [{1}]", column, table);

                return res;
            }
            catch (Exception ex)
            {
                // Any failure is rethrown as a plain Exception carrying the SQL text, with the
                // provider error kept as the inner exception.
                throw new Exception(string.Format("SQL query failed. ({0})", sqlCmd), ex);
            }
        }

        /// <summary>
        /// Add a new AppConfig record
        /// </summary>
        /// <param name="cfgType"></param>
        /// <param name="displayName"></param>
        /// <param name="cfgValue1"></param>
        /// <param name="cfgValue2"></param>
        /// <param name="comment"></param>
        /// <returns></returns>
        internal int AddAppConfigRow(string cfgType, string displayName, string cfgValue1 = null, long? cfgValue2 = null, string comment = null)
        {
            // Stays -1 when a row with this CfgType already exists, which lets callers tell a
            // skipped insert from a saved one.
            int res = -1;

            // The value is bound as parameter @p0, while the table and column names are placed
            // into the text.
            string sqlCmd = string.Format("SELECT {1} FROM {0} WHERE {1} = @p0", AppConfigTable, CfgTypeColumn);
            // A null cfgType is sent to the query as an empty string. SqlQuery runs lazily, and
            // the Contains call below enumerates it and executes the SELECT.
            IEnumerable<string> versions = Database.SqlQuery<string>(sqlCmd, cfgType ?? string.Empty);

            // The duplicate check compares on CfgType alone, so calling again with the same type
            // but different values changes nothing.
            if ((versions != null) && !versions.Contains(cfgType))
            {
                // Created and LastChanged get the same UTC instant.
                DateTime now = DateTime.UtcNow;
                BaseEntities_AppConfig myNewCfg = new BaseEntities_AppConfig
                {
                    CfgType = cfgType,
                    CfgValue1 = cfgValue1,
                    CfgValue2 = cfgValue2,
                    Comment = comment,
                    Created = now,
                    LastChanged = now,
                    DisplayName = displayName
                };

                BaseEntities_AppConfigSet.Add(myNewCfg);
                // When this row is the only pending change, SaveChanges returns 1. Other pending
                // changes on the context are saved and counted too.
                res = this.SaveChanges();
            }

            return res;
        }

        #endregion [ ---------- DDL Methods ---------- ]

        #region [ ---------- Helpers ---------- ]
        /// <summary>
        /// Renders one value for SQL built as text. A string becomes N'...' with single quotes
        /// doubled, for example it's becomes N'it''s'. Null becomes the bare word NULL. Any other
        /// object is returned as is, and the caller formats it.
        /// </summary>
        internal static object InsertNullable(object obj)
        {
            if (obj is string)
            {
                return string.Format("N'{0}'", ((string)obj).Replace("'", "''"));
            }
            else if (obj != null)
            {
                return obj;
            }
            else
            {
                return "NULL";
            }
        }
        #endregion [ ---------- Helpers ---------- ]

        #region [ ---------- SQL Statements ---------- ]

        /// <summary>
        /// Builds one CREATE TABLE statement with every name in square brackets. Id is an
        /// auto-increment primary key, and the NOT NULL columns must be filled on every insert.
        /// </summary>
        internal int CreateJobControlTable()
        {
            // The tab characters in some lines are only whitespace inside the statement and do not
            // change the SQL.
            string sqlCommand = $"CREATE TABLE [{JobControlTable}] (\r\n" +
                $"                [{IdColumn}] integer PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
                $"                [{IsErrorColumn}] bit NOT NULL,\r\n" +
                $"                [{StartUTCColumn}] datetime NOT NULL,\r\n" +
                $"                [{InParamsColumn}] nvarchar(4000) NOT NULL,\r\n" +
                $"                [{InTargetColumn}] nvarchar(4000) NOT NULL,\r\n" +
                $"                [{InUserColumn}] nvarchar(4000) NOT NULL,\r\n" +
                $"                [{CtxtIdColumn}] bigint NOT NULL,\r\n" +
                $"                [{TargetIdColumn}] bigint NULL,\r\n" +
                $"                [{CredIdColumn}] bigint NULL,\r\n" +
                $"                [{DspNameColumn}] nvarchar(256) NULL,\r\n" +
                $"                [{CommentColumn}] nvarchar(256) NULL,\r\n" +
                $"                [{CreatedColumn}] datetime NULL,\r\n" +
                $"                [{ChangedColumn}] datetime NULL,\r\n" +
                $"                [{OutRuntimeColumn}] int NOT NULL,\r\n" +
                $"                [{OutNumErrColumn}] bigint NOT NULL,\r\n" +
                $"                [{OutRepStrColumn}] ntext NOT NULL,\r\n" +
                $"                [{OutPsObjsColumn}] nvarchar(4000) NULL,\r\n" +
                $"                [{TagNamesColumn}] nvarchar(4000) NULL,\r\n" +
                $"                [{OutMetaRepColumn}] ntext NULL,\r\n" +
                $"                [{ScrProxyIdColumn}] bigint NOT NULL,\r\n" +
                $"                [{OwnerColumn}] nvarchar(256) NOT NULL,\r\n" +
                $"                [{OutResMsgColumn}] nvarchar(4000) NULL,\r\n" +
                $"                [{RunFlagsColumn}] int NULL,\r\n" +
                $"                [{ReasonColumn}] nvarchar(4000) NULL,\r\n" +
                $"                [{AsyncExecColumn}] bit NULL,\r\n" +
                $"                [{OutErrStrColumn}] nvarchar(4000) NULL,\r\n" +
                $"\t\t\t    [{SRInstanceColumn}] nvarchar(256) NULL,\r\n" +
                $"\t\t\t    [{SourceIPColumn}] nvarchar(256) NULL,\r\n" +
                $"\t\t\t    [{MyOwnerIdColumn}] bigint NULL,\r\n" +
                $"\t\t\t    [{MyQueryIdColumn}] bigint NULL,\r\n" +
                $"                [{ExecutionSourceColumn}] int NULL,\r\n" +
                $"                [{OutResultLinkColumn}] nvarchar(4000) NULL\r\n" +
                $"                );";

            // The log entry follows execution, so it is written only when the CREATE does not
            // throw.
            int res = this.Database.ExecuteSqlCommand(sqlCommand);
            Log.ASR.InfoFormat("DataBaseInit: Create Table [{0}]", JobControlTable);
            return res;
        }

        /// <summary>
        /// Creates the config table and then seeds it with two rows. The returned value is the
        /// CREATE statement's result, not that of the inserts.
        /// </summary>
        internal int CreateAppConfigTable()
        {
            // CfgValue1 is nvarchar(100), which is where the version strings seeded below are
            // stored.
            string sqlCommand = $"CREATE TABLE [{AppConfigTable}] (\r\n" +
                                $"                [{IdColumn}] integer PRIMARY KEY AUTOINCREMENT NOT NULL,\r\n" +
                                $"                [{CfgTypeColumn}] nvarchar(100) NOT NULL,\r\n" +
                                $"                [{CfgVal1Column}] nvarchar(100) NULL,\r\n" +
                                $"                [{CfgVal2Column}] bigint NULL,\r\n" +
                                $"                [{ChangedColumn}] datetime NOT NULL,\r\n" +
                                $"                [{CreatedColumn}] datetime NOT NULL,\r\n" +
                                $"                [{DspNameColumn}] nvarchar(100) NOT NULL,\r\n" +
                                $"                [{CommentColumn}] nchar(100) NULL\r\n" +
                                $"                )";
            // This must run before the seeding calls, because AddAppConfigRow first selects from
            // this table.
            int res = this.Database.ExecuteSqlCommand(sqlCommand);

            // Set DBVersion
            AddAppConfigRow(cfgType: AppConfigHelper.APPCFG_TYPE_SCHEMAVERSION,
                displayName: AppConfigHelper.APPCFG_TYPE_SCHEMAVERSION,
                cfgValue1: AppStrings.DBVersion.ToString(),
                comment: "Database Schema Version"
                );

            // Set DBMinVersion
            AddAppConfigRow(cfgType: AppConfigHelper.APPCFG_TYPE_SCHEMAVERSIONMIN,
                displayName: AppConfigHelper.APPCFG_TYPE_SCHEMAVERSIONMIN,
                cfgValue1: AppStrings.DBMinVersion.ToString(),
                comment: "Database Minimum Schema Version"
                );

            // Logged after both seed rows, so the message means creation and seeding both finished
            // without throwing.
            Log.ASR.InfoFormat("DataBaseInit: Create Table [{0}]", AppConfigTable);
            return res;
        }

        /// <summary>
        /// Both names are wrapped in square brackets, and neither is changed in any other way
        /// before going into the statement text.
        /// </summary>
        internal int RenameTable(string prevName, string newName)
        {
            string sqlCommand = $"ALTER TABLE [{prevName}] RENAME TO [{newName}]";
            // The result is whatever the provider returns for the statement. The rename is logged
            // only when execution does not throw.
            int res = this.Database.ExecuteSqlCommand(sqlCommand);
            Log.ASR.InfoFormat("DataBaseInit: Rename Table [{0}] to [{1}]", prevName, newName);
            return res;
        }
        #endregion [ ---------- SQL Statements ---------- ]
    }
}
