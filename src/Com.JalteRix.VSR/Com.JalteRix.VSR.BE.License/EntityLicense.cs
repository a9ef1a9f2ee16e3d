/*
 * Wraps one shared license-checker instance behind static methods. The wrappers get the checker
 * from _GetInstance, which builds it on first use and drops it when Reset is set. Methods that
 * change or read license state hold _syncObj, so only one thread drives the checker at a time.
 * They turn the checker's boolean result plus LastError into an out error message. ReadLicense
 * reads the license and, when given an entity context, makes a fresh copy the only license entity
 * there. It then reports the result through runtime feedback and the event logger, including a
 * maintenance-date check for full licenses.
 */
using Com.JalteRix.VSR.Base.ModelData;
using System;
using System.Collections.Generic;
using System.Linq;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.License
{
    //-------------------------------------------------------------------------------------------------------------
    // Client-level API methods: Wrapper for Com.JalteRix.VSR.BE.License Public API methods
    //
    public partial class LicenseOperations
    {
        public static bool RegisterDemoVersion(LicInfo licData, out string errmsg)
        {
            // The lock serializes use of the shared checker, so the LastError read below belongs
            // to this RegisterDemo call and not to another thread's.
            lock (_syncObj)
            {
                var lic = _GetInstance();
                bool ret = lic.RegisterDemo(licData);
                // On success the message is an empty string rather than null; on failure it
                // carries the checker's last error.
                errmsg = ret ? "" : lic.LastError;
                return ret;
            }
        }

        /// <summary>
        /// Without a context, the license read by the checker is returned as is and nothing is
        /// reported. With a context, the returned object is the copy stored in that context, or
        /// null when nothing was read.
        /// </summary>
        public static LicInfo ReadLicense(EntityContext ctx, out string errmsg)
        {
            // Created before the lock; its Elapsed value is shown at the end of the success
            // message.
            var runtime = new Util.Util.ASRuntime();
            LicInfo lic = null;
            lock (_syncObj)
            {
                // The context only decides whether a newly built checker receives the product
                // version; a cached checker is reused as it is.
                var licCheck = _GetInstance(ctx);
                LicInfo freeLic = licCheck.ReadLicense();
                // Copied whether or not a license was read; it is passed on to the event log when
                // the license type is None.
                errmsg = licCheck.LastError;
                if(ctx == null)
                    return freeLic;

                if(freeLic != null)
                {
                    // Built inside the lock, so replacing the context's license entity cannot
                    // interleave with another ReadLicense.
                    lic = _CreateSingleton(freeLic, ctx);
                }
            }

            // Feedback and event logging run after the lock is released and only when a context
            // copy was made.
            if (lic != null)
            {
                // For an OEM license the message starts with the licensed product name and a
                // space; otherwise it starts directly with "License is".
                string oem = lic.IsOEM() ? (lic.GetLicensedProduct() + " ") : "";
                RuntimeFeedback.SuccessEvent("{0}License is {1} ({2}-User, {3} remaining), until {4} ({5}, {6}).",
                    oem, lic.LicenseType, lic.UserLimit, lic.UsersRemaining, lic.ExpiresOn.ToShortDateString(), lic.RemainingDays, runtime.Elapsed);

                // Event logging is skipped entirely while EventLogger is unset.
                if (EventLogger != null)
                    WriteEventlog(EventLogger, lic, errmsg);

                if (lic is LicFull full)
                {
                    string error = "";
                    // A maintenance date on or before 1 Jan 2000 counts as no maintenance at all.
                    // A date before today counts as expired, and the message names the day after
                    // MntUntil, because MntUntil is the last covered day.
                    if (full.MntUntil <= new DateTime(2000, 1, 1))
                        error = "No product maintenance!";
                    else if (full.MntUntil < DateTime.Today) // Until Yesterday
                        error = "Product maintenance expired since " + full.MntUntil.AddDays(1).ToShortDateString() + "!";

                    // Maintenance problems only go to the event logger; they never reach errmsg or
                    // the return value.
                    if (!string.IsNullOrEmpty(error) && EventLogger != null)
                        EventLogger.WLicense(lic, error);
                }
            }

            return lic;
        }

        internal static LicInfo GetLicInfo(EntityContext ctx)
        {
            // Returns null when the context holds no license entity.
            return ctx.GetEntities<LicInfo>(false).ToList().FirstOrDefault();
        }

        /// <summary>
        /// Same pattern as RegisterDemo: the checker is called under the lock, and the message is
        /// empty on success.
        /// </summary>
        internal static bool ActivateLicense(LicInfo licData, string activationKey, out bool isReused, out string errmsg)
        {
            lock (_syncObj)
            {
                var lic = _GetInstance();
                bool ret = lic.ActivateLicense(activationKey, out isReused, licData);
                errmsg = ret ? "" : lic.LastError;
                return ret;
            }
        }

        internal static bool ActivateOfflineLicense(LicInfo licData, string unlockKey, string activationKey, out bool isReused, out string errmsg)
        {
            lock (_syncObj)
            {
                var lic = _GetInstance();
                bool ret = lic.ActivateOfflineLicense(unlockKey, activationKey, out isReused, licData);
                errmsg = ret ? "" : lic.LastError;
                return ret;
            }
        }

        internal static string GetLicenseCode()
        {
            return _GetInstance().GetLicenseCode(4);
        }

        /// <summary>
        /// These query wrappers call the checker without taking _syncObj.
        /// </summary>
        internal static bool IsSerialNumber(string key)
        {
            return _GetInstance().IsSerialNumber(key);
        }

        internal static bool CheckKeyModules(string[] keys, LicenseModule[] allowedModules)
        {
            return _GetInstance().CheckKeyModules(keys, allowedModules);
        }

        internal static bool CheckKeyExpired(string[] keys, bool ignoreUnset = false)
        {
            return _GetInstance().CheckKeyExpired(keys, ignoreUnset);
        }

        internal static bool IsLicenseInitialized()
        {
            return _GetInstance().IsLicenseInitialized();
        }

        internal static bool AddActivationKey(string key, out bool isReused, out string errmsg)
        {
            lock (_syncObj)
            {
                LicCode lic = _GetInstance();
                bool ret = lic.AddActivationKey(key, out isReused);
                errmsg = ret ? "" : lic.LastError;
                return ret;
            }
        }

        //------------------------------------------------------------------------------------------------------------
        // Custom User Licensing Methods
        //
        public static string ToNormalized(string username)
        {
            // Trimming happens before the flag check, so whitespace is removed even when
            // normalization is off. A null username throws on Trim.
            string user = username.Trim();
            if (!FORCENORMALIZE)
                return user;

            // Upper-casing follows the current culture, so the same name can normalize differently
            // under different cultures.
            return user.ToUpper(System.Globalization.CultureInfo.CurrentCulture);
        }

        public static bool WouldNormalize(string username)
        {
            username = username.Trim();
            string norm = ToNormalized(username);
            // With FORCENORMALIZE set, " admin " trims to "admin" and normalizes to "ADMIN", so
            // this returns true, while "ADMIN" returns false. With the flag off, both sides are
            // the same trimmed string, so the result is false.
            return !string.Equals(username, norm, StringComparison.Ordinal);
        }

        internal static bool CheckUserLicense(LicInfo currLic, string username, bool enableDeactivated = false)
        {
            // Checks against the base module when no module is given.
            return CheckUserLicense(LicenseModule.licBase, currLic, username, enableDeactivated);
        }

        internal static bool CheckUserLicense(LicenseModule mod, LicInfo currLic, string username, bool enableDeactivated = false)
        {
            lock (_syncObj)
                return _GetInstance().CheckUserLicense(mod, currLic, username, enableDeactivated);
        }

        internal static bool ExistUserLicense(LicenseModule mod, LicInfo currLic, string username)
        {
            lock (_syncObj)
                return _GetInstance().ExistUserLicense(mod, currLic, username);
        }
 
        internal static bool DeactivateUserLicense(LicenseModule mod, LicInfo currLic, string userName)
        {
            lock (_syncObj)
                return _GetInstance().DeactivateUserLicense(mod, currLic, userName);
        }

        internal static IEnumerable<string> GetUserLicenses(LicenseModule mod, bool activated = true)
        {
            var lic = _GetInstance();
            IEnumerable<string> names = lic.GetActivatedUserLicenses(mod, activated);
            // A null list from the checker becomes an exception carrying LastError, so callers get
            // either a sequence or an exception.
            if (names == null)
                throw new Exception("Error accessing license: " + lic.LastError);
            return names;
        }

        //----------------------------------------------------------------------------------------------------------------
        // General Internal License Methods
        //
        private static LicCode _GetInstance(EntityContext ctx = null)
        {
            // Setting Reset discards the cached checker once; the flag is cleared so later calls
            // reuse the rebuilt instance.
            if (Reset)
            {
                _instance = null;
                Reset = false;
            }

            string machine = NetworkInfo.GetMachineNameFQDN();
            // When LICFIXED is set and nothing is cached, a fixed checker replaces the protector.
            // Once built, either kind stays cached until Reset, whatever later flags or contexts
            // are passed.
            if (_instance == null && LICFIXED) // For Tests
                _instance = new LicFixed(WinHelper.GetVersion(true), machine, LicenseFile);

            if (_instance == null) // Regular License Checker
            {
                // The version string is passed only when a context is supplied. A protector first
                // built without a context keeps a null version until Reset.
                _instance = new LicProtector(
                    new LicProtector.ProtectorConfig(ctx == null ? null : WinHelper.GetVersion(true).ToString(), machine, LicenseFile, InternetProxy));
            }

            return _instance;
        }

        private static void WriteEventlog(ServiceEventLogger evt, LicInfo lic, string errmsg)
        {
            // Order matters here. Type None is reported as missing before expiry is checked, and
            // an expired license is reported as expired whatever its subtype, so the full and
            // evaluation messages appear only for unexpired licenses.
            if (lic.LicenseType == LicenseTypes.None)
                evt.ENoLicense(lic, errmsg);
            else if (lic.Expired)
                evt.ELicenseExpired(lic);
            else if (lic is LicFull full)
                evt.IFullLicenseValid(lic as LicFull);
            else if (lic is LicDemo)
                evt.WEvalLicenseValid(lic as LicDemo);
            else
                Log.ASR.DbgAssertFormat("Unknown license type {0}", lic.GetType());
        }

        private static LicInfo _CreateSingleton(LicInfo fromLic, EntityContext toCtx)
        {
            // The previous entity is captured before the new one is created, so its
            // EndUserRemaining can be carried over.
            var lics = toCtx.GetEntities<LicInfo>(false); // No automatic populate
            LicInfo oldLic = lics.FirstOrDefault();
            LicInfo lic = null;
            if (fromLic is LicFull)
                lic = toCtx.CreatePrivateEntity<LicFull>();
            else if (fromLic is LicDemo)
                lic = toCtx.CreatePrivateEntity<LicDemo>();
            else
                Log.ASR.DbgAssertFormat(false, "FATAL: Unexpected license type: {0}", fromLic.GetType().FullName);

            if (lic != null)
            {
                // All data comes from the freshly read license except EndUserRemaining, which is
                // restored from the previous entity so the counter survives a re-read.
                BaseEntity.CopyData(lic, fromLic, false);
                if (oldLic != null)
                {
                    lic.EndUserRemaining = oldLic.EndUserRemaining;
                }

                lic.Publish();
            }

            // Old entities are deleted after the new one is published. On an unexpected type
            // nothing is created, yet the old entities are still deleted and null is returned.
            if (lics.Count() > 0)
                toCtx.DeleteEntities(lics);

            return lic;
        }
    }
}
