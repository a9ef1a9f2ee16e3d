using System;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.License
{
    //----------------------------------------------------------------------------------------------------------------
    // Com.JalteRix.VSR.BE.License Public API methods. Do not remove and do not change signatures
    //
    public partial class LicenseOperations
    {
        /// <summary>
        /// When true, ToNormalized upper-cases names and WouldNormalize can return true.
        /// </summary>
        public static bool FORCENORMALIZE = false;
        public static bool LICFIXED = false;

        public static ServiceEventLogger EventLogger = null;
        /// <summary>
        /// Use Internet proxy for updating the license. Format = see MSDN for HttpWebRequest.Proxy property
        /// </summary>
        public static string InternetProxy = null;
        public static bool LICTEST = false;
        /// <summary>
        /// Consumed by the next _GetInstance call, which drops the cached checker and clears this
        /// flag.
        /// </summary>
        public static bool Reset = false;
        /// <summary>
        /// Serialises only the calls that take it. The end-client methods below reach the checker
        /// without it.
        /// </summary>
        private static readonly object _syncObj = new object(); // To prevent multiple Threads accessing BE / Licensing
        /// <summary>
        /// Created lazily by _GetInstance and reused until Reset is set.
        /// </summary>
        private static LicCode _instance = null;

        /// <summary>
        /// Always licBase, whatever license is passed.
        /// </summary>
        internal static LicenseModule GetMainModule(LicInfo currLic) => LicenseModule.licBase;

        //------------------------------------------------------------------------------------------------------------
        // END-CLIENT License Methods below here
        //
        public static int GetEndUserItemCount()
        {
            return _GetInstance().GetEndUserItems();
        }

        public static int GetAdminUserItemCount()
        {
            return _GetInstance().GetAdminUserItems();
        }

        public static int GetEndUserActions()
        {
            return _GetInstance().GetEndUserActions();
        }

        internal static bool CanInitEndUserData(string activationKey, out string errorMsg)
        {
            return _GetInstance().CanInitEndUserData(activationKey, out errorMsg);
        }

        /// <summary>
        /// Increments by the checker's default step of 1.
        /// </summary>
        internal static int IncEndUserItems()
        {
            return _GetInstance().IncEndUserItems();
        }

        internal static int IncAdminUserItems()
        {
            return _GetInstance().IncAdminUserItems();
        }

        public static DateTime GetEndUserPeriod()
        {
            return _GetInstance().GetEndUserPeriod();
        }

        public static DateTime GetAdminUserPeriod()
        {
            return _GetInstance().GetAdminUserPeriod();
        }

        /// <summary>
        /// Reset End-User Counters
        /// </summary>
        /// <param name="reset"> Target Function</param>
        /// <param name="item"> Target or old current single object </param>
        /// <returns>Ok or not</returns>
        public static bool ResetEUL(Func<CItem, bool> reset, CItem item)
        {
            return _GetInstance().ResetEUL(reset, item);
        }

        /// <summary>
        /// Reset Admin-User Counters
        /// </summary>
        /// <param name="reset"> Target Function</param>
        /// <param name="item"> Target or old current single object </param>
        /// <returns>Ok or not</returns>
        public static bool ResetAUL(Func<CItem, bool> reset, CItem item)
        {
            return _GetInstance().ResetAUL(reset, item);
        }

        internal static bool ResetEndUserItems(bool triggerDBReset = false)
        {
            return _GetInstance().ResetEndUserItems(triggerDBReset);
        }

        internal static bool ResetAdminUserItems(bool triggerDBReset = false)
        {
            return _GetInstance().ResetAdminUserItems(triggerDBReset);
        }

        // Generic Framework Key/Value Store
        internal static bool SetData(string key, string value, bool visible = false)
        {
            return _GetInstance().SetData(key, value, visible);
        }

        public static string GetData(string key)
        {
            return _GetInstance().GetData(key);
        }
    }
}
