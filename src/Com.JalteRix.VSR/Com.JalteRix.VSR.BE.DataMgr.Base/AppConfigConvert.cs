/*
 * Converts configuration rows between the database shape BaseEntities_AppConfig and the framework
 * AppConfig entity, in both directions. Reading builds the entity through the given EntityContext
 * and sets ID and timestamps by name through BaseEntity.__SetFrmwkProp. It passes the text fields
 * through StrHelper.Truncate with a limit of 100 and then publishes the entity. Writing copies the
 * values into a new row object with no limits applied.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;

using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.DataMgr.Base
{
    public static class AppConfigConvert
    {
        /// <summary>
        /// Limit used only on the read path, for DisplayName, Comment, CfgType and CfgValue1.
        /// </summary>
        private const short MAX_COLUMN_LENGTH_100 = 100;

        public static Com.JalteRix.Util.Entities.Framework.AppConfig ToAppConfig(BaseEntities_AppConfig appConfigDb, EntityContext appContext)
        {
            if (appConfigDb == null) { return null; }

            var ret = appContext.CreatePrivateEntity<Com.JalteRix.Util.Entities.Framework.AppConfig>();

            BaseEntity.__SetFrmwkProp(ret, "ID", appConfigDb.Id);
            ret.DisplayName = StrHelper.Truncate(appConfigDb.DisplayName, MAX_COLUMN_LENGTH_100);
            ret.Comment = StrHelper.Truncate(appConfigDb.Comment, MAX_COLUMN_LENGTH_100);

            BaseEntity.__SetFrmwkProp(ret, "Created", appConfigDb.Created);
            BaseEntity.__SetFrmwkProp(ret, "LastChanged", appConfigDb.LastChanged);

            ret.CfgType = StrHelper.Truncate(appConfigDb.CfgType, MAX_COLUMN_LENGTH_100);
            ret.CfgValue1 = StrHelper.Truncate(appConfigDb.CfgValue1, MAX_COLUMN_LENGTH_100);
            // A missing CfgValue2 reads as 0, so an empty column and a stored 0 look the same to
            // callers.
            ret.CfgValue2 = ((appConfigDb.CfgValue2.HasValue)
                ? appConfigDb.CfgValue2.Value
                : 0L);

            // Called last, after every property including the framework ones has been set.
            ret.Publish();

            return ret;
        }

        public static BaseEntities_AppConfig ToAppConfigDB(Com.JalteRix.Util.Entities.Framework.AppConfig appConfig)
        {
            if (appConfig == null) { return null; }

            var ret = new BaseEntities_AppConfig()
            {
                Id = appConfig.ID,
                DisplayName = appConfig.DisplayName,
                Comment = appConfig.Comment,

                Created = appConfig.Created,
                LastChanged = appConfig.LastChanged,

                CfgType = appConfig.CfgType,
                CfgValue1 = appConfig.CfgValue1,
                CfgValue2 = appConfig.CfgValue2,
            };

            return ret;
        }
    }
}
