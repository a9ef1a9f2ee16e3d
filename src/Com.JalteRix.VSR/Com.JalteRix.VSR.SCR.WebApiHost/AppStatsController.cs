using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
    /// <summary>
    /// AppStats microapp controller.
    /// </summary>
    public class AppStatsController : AuthorizedController<AppStats> {
        /// <summary>
        /// Can execute GET requests
        /// </summary>
        [EnableQuery(AllowedQueryOptions = AllowedQueryOptions.All)]
        public override IQueryable<AppStats> Get() {
            // Timer whose elapsed time goes into the log line once the statistics are built.
            ASRuntime rt = new ASRuntime();
            AppStats stats = _GetRuntimeStats();
            Log.OData.InfoFormat("[{0}] {1} statistics ({2}).", IdentityName(), stats, rt.Elapsed);
            return ODataHelper.AsQueryable(stats);
        }


        #region Overrides

        /// <summary>
        /// Gets the statistics
        /// </summary>
        protected override AppStats GetEntityByKey(long key) {
            // The key is not used: every key returns the same single statistics entity.
            return _GetRuntimeStats();
        }

        /// <summary>
        /// The related Entity schema
        /// </summary>
        public override EntitySchema TypeSchema {
            get { return AppStats.Schema; }
        }

        #endregion // Overrides

        public AppStatsController(IEntitiesHandler handler)
            : base(handler) {
        }

        #region Implementation

        /// <summary>
        /// Gets the runtime statistics, extended by the current user's access info
        /// </summary>
        private AppStats _GetRuntimeStats() {
            // get instance 
            var stats = _Context.GetCtx().GetEntities<AppStats>(false).FirstOrDefault();

            // no instance => no database initialized !
            if (stats != null) {
                // update computed properties only
                stats.SetComputedProps();

                // Access Info extension 
                if (Identity() != null) {
                    RequestInfo reqInfo = GetRequestInfo();
                    // The per-user fields go on a copy, so the instance taken from the context
                    // gets none of them.
                    AppStats statsEx = new AppStats();
                    BaseEntity.CopyData(statsEx, stats, false);
                    statsEx.RT_DynCurrentUser = reqInfo.Roles.IdentityName;
                    statsEx.RT_DynCurrentUserAccounts = reqInfo.Roles.AccountNames;
                    statsEx.RT_DynCurrentUserRoleID = reqInfo.Roles.RoleID;

                    // ID list for all account IDs the current user is the owner
                    statsEx.RT_IDLIST_DynCurrentUserOwnerIDs =
                        IDList.ToSerializedIDs(
                            reqInfo.Roles.Accounts.Where(account => WellKnownIDs.IsATEAMAccount(account))
                                .Select(account => account.ID), true);
                    // From here on the caller gets the copy with the current user's access info.
                    stats = statsEx;
                }
            } else {
                Log.OData.DbgAssertFormat("No AppStats entity?!");
            }

            // Null when the database holds no AppStats entity; the per-user fields are set only
            // for an authenticated identity.
            return stats;
        }

        #endregion // Implementation
    }
}
