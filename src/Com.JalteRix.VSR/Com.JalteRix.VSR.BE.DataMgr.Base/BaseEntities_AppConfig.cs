/*
 * Plain row shape of a configuration entry, filled by the context and translated by
 * AppConfigConvert.
 */
using System;

namespace Com.JalteRix.VSR.BE.DataMgr.Base
{
    public class BaseEntities_AppConfig
    {
        #region Constructors

        public BaseEntities_AppConfig()
        {
        }

        #endregion

        #region Properties

        public long Id { get; set; }

        public string CfgType { get; set; }

        public string CfgValue1 { get; set; }

        /// <summary>
        /// Nullable in the row; AppConfigConvert turns null into 0 when reading.
        /// </summary>
        public long? CfgValue2 { get; set; }

        public DateTime LastChanged { get; set; }

        public DateTime Created { get; set; }

        public string DisplayName { get; set; }

        public string Comment { get; set; }

        #endregion
    }
}
