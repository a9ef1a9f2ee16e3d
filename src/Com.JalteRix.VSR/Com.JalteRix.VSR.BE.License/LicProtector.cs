/*
 * Adapts the LicenseWrapper library to the LicCode base class. Each LicenseModule reaches the
 * wrapper by its enum member name. Most calls that change the licence pass through _Result, which
 * copies the wrapper's error into LastError. ReadLicense builds a LicDemo or LicFull from the
 * state of the base module, or a placeholder that carries the reason there is none. User licences
 * are the wrapper's per-module user entries. The end-user and admin-user counters are integers
 * kept as text in the wrapper's data store.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;

using Com.JalteRix.Util.LicProtector.LicenseWrapper;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.License
{
    //----------------------------------------------------------------------------------------------------------------
    // The regular license: the LicProtector licence file through the LicenseWrapper; one module per LicenseModule
    //
    internal class LicProtector : LicCode
    {
        /// <summary>
        /// The machine goes to demo registration; the licence file path goes to the wrapper and to
        /// the licence's display name.
        /// </summary>
        internal class ProtectorConfig
        {
            public ProtectorConfig(string version, string machine, string licFile, string proxy)
            {
                Version = version;
                Machine = machine;
                LicFile = licFile;
                Proxy = proxy;
            }

            public string Version { get; private set; }
            public string Machine { get; private set; }
            public string LicFile { get; private set; }
            public string Proxy { get; private set; }
        }

        private const string ENDUSER_ITEMS = "EndUserItems";
        private const string ADMINUSER_ITEMS = "AdminUserItems";

        private readonly ProtectorConfig _config;
        private readonly LicenseWrapper _wrapper;

        public LicProtector(ProtectorConfig config)
        {
            _config = config;
            // A null licence file path reaches the wrapper as an empty string.
            _wrapper = new LicenseWrapper(new SecureString(), config.LicFile ?? "");
        }

        /// <summary>
        /// The wrapper knows modules by name, e.g. LicenseModule.licBase gives "licBase".
        /// </summary>
        private static string _Module(LicenseModule mod)
        {
            return mod.ToString();
        }

        /// <summary>
        /// Clears LastError on success and copies the wrapper's error on failure, then returns ok
        /// unchanged, so callers can return it directly.
        /// </summary>
        private bool _Result(bool ok)
        {
            LastError = ok ? "" : _wrapper.LastError;
            return ok;
        }

        internal override LicInfo ReadLicense()
        {
            LicenseWrapper.ModuleState state;
            string tag;
            int days = _wrapper.GetRemainingDaysEx(_Module(LicenseModule.licBase), out state, out tag);
            // Only On and Demo count as licensed; any other state of the base module ends in the
            // placeholder below.
            if (state == LicenseWrapper.ModuleState.On || state == LicenseWrapper.ModuleState.Demo)
            {
                LicInfo lic = (state == LicenseWrapper.ModuleState.Demo) ? (LicInfo)new LicDemo() : new LicFull();
                lic.LicenseType = (state == LicenseWrapper.ModuleState.Demo) ? LicenseTypes.Demo : LicenseTypes.Standard;
                lic.DisplayName = _config.LicFile;
                lic.UserLimit = _wrapper.GetTotalLicenses(_Module(LicenseModule.licBase));
                lic.UsersRemaining = _wrapper.GetRemainingLicenses(_Module(LicenseModule.licBase));
                // int.MaxValue remaining days means no end; otherwise the expiry counts from today
                // at midnight, e.g. 30 days gives today plus 30.
                _SetExpiry(lic, days == int.MaxValue ? DateTime.MaxValue : DateTime.Today.AddDays(days));
                _AddLicFeatures(lic);
                LastError = "";
                return lic;
            }

            // no licence file: no licence; a licence file that does not open or validate: an invalid licence
            LastError = string.IsNullOrEmpty(_wrapper.LastError) ? "No license" : _wrapper.LastError;
            var none = new LicFull();
            none.DisplayName = "no license";
            // Invalid when the licence file exists but gave no licence; None when no path is set
            // or the file is missing, since File.Exists is false then.
            none.LicenseType = File.Exists(_config.LicFile ?? "") ? LicenseTypes.Invalid : LicenseTypes.None;
            none.Comment = LastError;
            // The placeholder gets the earliest possible expiry.
            _SetExpiry(none, DateTime.MinValue);
            return none;
        }

        internal override bool RegisterDemo(LicInfo fromLic)
        {
            // Sends the customer fields of fromLic with the language "en" and the configured
            // machine; only IsTrue counts as success.
            var result = _wrapper.WriteCustomerInfos("", fromLic.FirstName, fromLic.LastName, fromLic.MailAddress, fromLic.Company,
                                                     fromLic.Street, fromLic.ZIPCode, fromLic.City, fromLic.Country, "en", _config.Machine);
            return _Result(result == LicenseWrapper.FunctionResults.IsTrue);
        }

        internal override bool ActivateLicense(string activationKey, out bool isReused, LicInfo fromLic)
        {
            // Online activation is just adding the key; fromLic is not needed for it.
            return AddActivationKey(activationKey, out isReused);
        }

        internal override bool ActivateOfflineLicense(string unlockKey, string activationKey, out bool isReused, LicInfo fromLic)
        {
            // The activation key is added only when the unlock key succeeded. isReused therefore
            // describes the unlock key when that one failed, and the activation key otherwise.
            return AddActivationKey(unlockKey, out isReused) && AddActivationKey(activationKey, out isReused);
        }

        internal override bool AddActivationKey(string key, out bool isReused)
        {
            var result = _wrapper.AddKey(key);
            // An already used key sets isReused but still returns false, since only IsTrue
            // succeeds.
            isReused = (result == LicenseWrapper.FunctionResults.KeyAlreadyUsed);
            return _Result(result == LicenseWrapper.FunctionResults.IsTrue);
        }

        internal override string GetLicenseCode(byte id = COPY_PROTECTION_TYPE)
        {
            return _wrapper.GetInstCode(id);
        }

        internal override bool IsSerialNumber(string key)
        {
            return _wrapper.IsSerialNumber(key);
        }

        internal override bool IsLicenseInitialized()
        {
            return _Result(_wrapper.Init());
        }

        internal override bool CheckKeyModules(string[] keys, LicenseModule[] allowedModules)
        {
            // Each key must be valid and name one of the allowed modules; e.g. a licEndUser key
            // with only licBase allowed fails. An empty key array passes, because All is true over
            // no elements.
            return keys.All(key => _wrapper.IsKeyValid(key) && allowedModules.Any(mod => _Module(mod).Equals(_wrapper.GetModuleID(key))));
        }

        /// <returns>true when no key has expired (an unset date counts as expired unless ignoreUnset)</returns>
        internal override bool CheckKeyExpired(string[] keys, bool ignoreUnset = false)
        {
            foreach (var key in keys)
            {
                DateTime expiry;
                // The expiry text is parsed with the invariant culture; empty or unreadable text
                // counts as an unset date.
                if (!DateTime.TryParse(_wrapper.GetKeyExpiryDate(key), CultureInfo.InvariantCulture, DateTimeStyles.None, out expiry))
                {
                    if (!ignoreUnset) return false;
                }
                else if (expiry < DateTime.Today)
                {
                    // A key that expires today still counts; one expired key is enough for false,
                    // and an empty key array gives true.
                    return false;
                }
            }
            return true;
        }

        //----------------------------------------------------------------------------------------------------------------
        // Custom Licensing Methods: the user licenses are the entries of a module
        //
        internal override bool CheckUserLicense(LicenseModule mod, LicInfo currLic, string username, bool enable = false)
        {
            // Existing entry: without enable this is true with no change, with enable the entry is
            // activated. A user without an entry is registered whether enable is set or not.
            if (_wrapper.ExistUserLicense(_Module(mod), username))
                return _Result(!enable || _wrapper.ActivateUserLicense(_Module(mod), username));
            return _Result(_wrapper.RegisterUserLicense(_Module(mod), username));
        }

        internal override bool ExistUserLicense(LicenseModule mod, LicInfo currLic, string username)
        {
            return _wrapper.ExistUserLicense(_Module(mod), username);
        }

        internal override bool DeactivateUserLicense(LicenseModule mod, LicInfo currLic, string username)
        {
            return _Result(_wrapper.DeactivateUserLicense(_Module(mod), username));
        }

        internal override IEnumerable<string> GetActivatedUserLicenses(LicenseModule mod, bool activated = true)
        {
            var names = _wrapper.GetActivatedUserLicenses(_Module(mod), activated);
            // LastError is copied even when names came back, so it reflects this call alone.
            LastError = _wrapper.LastError;
            return names;
        }

        internal override bool SetData(string name, string value, bool visible = false)
        {
            return _Result(_wrapper.SetData(name, value, visible));
        }

        internal override string GetData(string name)
        {
            return _wrapper.GetData(name);
        }

        //----------------------------------------------------------------------------------------------------------------
        // End-user and admin-user counters, kept in the licence data store
        //
        private int _GetCount(string key)
        {
            int count;
            // A missing or non-numeric stored value counts as 0.
            return int.TryParse(GetData(key), out count) ? count : 0;
        }

        private int _IncCount(string key, int inc)
        {
            int count = _GetCount(key) + inc;
            // Example: stored "4" and inc 1 writes "5" and returns 5; a failed write returns -1
            // instead of the new count.
            return SetData(key, count.ToString(CultureInfo.InvariantCulture)) ? count : -1;
        }

        internal override int IncEndUserItems(int inc = 1) { return _IncCount(ENDUSER_ITEMS, inc); }
        internal override int IncAdminUserItems(int inc = 1) { return _IncCount(ADMINUSER_ITEMS, inc); }
        /// <summary>
        /// A reset writes "0" to the counter in the licence data store.
        /// </summary>
        internal override bool ResetEndUserItems(bool triggerDBReset = false) { return SetData(ENDUSER_ITEMS, "0"); }
        internal override bool ResetAdminUserItems(bool triggerDBReset = false) { return SetData(ADMINUSER_ITEMS, "0"); }
        internal override int GetEndUserItems() { return _GetCount(ENDUSER_ITEMS); }
        internal override int GetAdminUserItems() { return _GetCount(ADMINUSER_ITEMS); }

        internal override int GetEndUserActions()
        {
            // The number of end-user actions is the licence count of the licEndUser module.
            return _wrapper.GetTotalLicenses(_Module(LicenseModule.licEndUser));
        }

        internal override bool CanInitEndUserData(string activationKey, out string errorMsg)
        {
            // A self-service key is one valid for the licEndUser module; the error message names
            // the key.
            bool ok = CheckKeyModules(new[] { activationKey }, new[] { LicenseModule.licEndUser });
            errorMsg = ok ? "" : string.Format("Not a self-service activation key: {0}", activationKey);
            return ok;
        }

        internal override bool ResetEUL(Func<CItem, bool> reset, CItem item)
        {
            // The counter is reset only when reset(item) succeeded, since && skips it otherwise.
            return reset(item) && ResetEndUserItems(true);
        }

        internal override bool ResetAUL(Func<CItem, bool> reset, CItem item)
        {
            return reset(item) && ResetAdminUserItems(true);
        }

        internal override DateTime GetEndUserPeriod()
        {
            // The periods are module expiry dates: licEndUser for end users, licBase for admin
            // users.
            return _wrapper.ModuleExpiresOn(_Module(LicenseModule.licEndUser));
        }

        internal override DateTime GetAdminUserPeriod()
        {
            return _wrapper.ModuleExpiresOn(_Module(LicenseModule.licBase));
        }
    }
}
