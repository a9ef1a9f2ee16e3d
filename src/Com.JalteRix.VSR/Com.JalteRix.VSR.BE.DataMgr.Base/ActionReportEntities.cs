/*
 * Entity Framework context exposing configuration rows and job run rows, which AppConfigConvert
 * and JobControlConvert translate to and from framework entities.
 */
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.VSR.BE.DataMgr.Base
{
    public class ActionReportEntities : DbContext
    {
        /// <summary>
        /// Text limits used by JobControlConvert when writing rows: 256 for DisplayName, Comment,
        /// SRInstance and SourceIP, and 4000 for the longer fields.
        /// </summary>
        public const short MAX_COLUMN_LENGTH_BYTE = 256;
        public const short MAX_COLUMN_LENGTH_SHORT = 4000;

        /// <summary>
        /// Creates a new object.
        /// </summary>

        #region Constructors

        public ActionReportEntities(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// With contextOwnsConnection left false, disposing the context leaves the given connection
        /// for the caller to close.
        /// </summary>
        public ActionReportEntities(System.Data.Entity.Core.EntityClient.EntityConnection connection, bool contextOwnsConnection = false)
            : base(connection, contextOwnsConnection)
        {
        }

        public ActionReportEntities()
            : base("name=ActionReportEntities")
        {
        }

        #endregion

        #region Methods 

        /// <summary>
        /// Throwing here blocks Code First model building, so the model must come from mapping
        /// metadata reached through the connection string.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            throw new UnintentionalCodeFirstException();
        }

        #endregion

        #region Properties

        public virtual DbSet<BaseEntities_AppConfig> BaseEntities_AppConfigSet { get; set; }

        public virtual DbSet<BaseEntities_JobControl> BaseEntities_JobControlSet { get; set; }

        #endregion
    }
}
