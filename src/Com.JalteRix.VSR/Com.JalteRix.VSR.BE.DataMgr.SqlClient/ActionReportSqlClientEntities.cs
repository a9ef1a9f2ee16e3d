/*
 * Entity context for the action report model over SqlClient; the constructors forward a named
 * config entry, an explicit connection string, or an open EntityConnection whose ownership the
 * caller decides.
 */
using System.Data.Entity.Core.EntityClient;
using Com.JalteRix.VSR.BE.DataMgr.Base;

namespace Com.JalteRix.VSR.BE.DataMgr.SqlClient
{
    public class ActionReportSqlClientEntities : ActionReportEntities
    {
        public ActionReportSqlClientEntities()
            : base("name=ActionReportEntities")
        {

        }
        public ActionReportSqlClientEntities(string connectionString)
            : base(connectionString)
        {

        }
        public ActionReportSqlClientEntities(EntityConnection connection, bool contextOwnsConnection = false)
            : base(connection, contextOwnsConnection)
        {
        }
    }
}
