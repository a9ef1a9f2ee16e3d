/*
 * Abstract base for the license checkers. Subclasses must implement ReadLicense, CheckUserLicense
 * and ExistUserLicense; the other operations are virtual and throw NotImplementedException unless
 * a subclass overrides them. Failures are reported through LastError, which LicenseOperations
 * reads right after a call to build its error messages. The protected static helpers fill in a
 * LicInfo: merging customer fields, setting expiry together with remaining days and the expired
 * flag, setting the maintenance end, adding feature flags, and building an upper bound for a minor
 * version.
 */
using Com.JalteRix.VSR.Base.ModelData;

using System;
using System.Collections.Generic;

using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.License
{
    //----------------------------------------------------------------------------------------------------------------
    // License base class
    //
    abstract class LicCode
    {
        protected const byte COPY_PROTECTION_TYPE = 4;
        internal abstract LicInfo ReadLicense();
        /// <summary>
        /// Only subclasses can set this; GetLastError returns the same value.
        /// </summary>
        public string LastError { get; protected set; }
        internal string GetLastError()
        {
            return LastError;
        }

        internal virtual bool RegisterDemo(LicInfo fromLic)
        {
            throw new NotImplementedException();
        }

        internal virtual bool ActivateLicense(string activationKey, out bool isReused, LicInfo fromLic)
        {
            throw new NotImplementedException();
        }

        internal virtual bool ActivateOfflineLicense(string unlockKey, string activationKey, out bool isReused, LicInfo fromLic)
        {
            throw new NotImplementedException();
        }

        internal virtual string GetLicenseCode(byte id = COPY_PROTECTION_TYPE)
        {
            throw new NotImplementedException();
        }

        internal virtual bool IsSerialNumber(string key)
        {
            throw new NotImplementedException();
        }

        internal virtual bool IsLicenseInitialized()
        {
            throw new NotImplementedException();
        }

        internal virtual bool CheckKeyModules(string[] keys, LicenseModule[] allowedModules)
        {
            throw new NotImplementedException();
        }

        internal virtual bool CheckKeyExpired(string[] keys, bool ignoreUnset = false)
        {
            throw new NotImplementedException();
        }

        internal virtual bool AddActivationKey(string key, out bool isReused)
        {
            throw new NotImplementedException();
        }

        //----------------------------------------------------------------------------------------------------------------
        // Custom Licensing Methods
        //
        internal abstract bool CheckUserLicense(LicenseModule mod, LicInfo currLic, string username, bool enable = false);
        internal abstract bool ExistUserLicense(LicenseModule mod, LicInfo currLic, string username);

        internal virtual bool DeactivateUserLicense(LicenseModule mod, LicInfo currLic, string username)
        {
            throw new NotImplementedException();
        }

        internal virtual IEnumerable<string> GetActivatedUserLicenses(LicenseModule mod, bool activated = true)
        {
            throw new NotImplementedException();
        }

        internal virtual bool SetData(string name, string value, bool visible = false)
        {
            throw new NotImplementedException();
        }

        internal virtual string GetData(string name)
        {
            throw new NotImplementedException();
        }

        internal virtual int IncEndUserItems(int inc = 1)
        {
            throw new NotImplementedException();
        }

        internal virtual int IncAdminUserItems(int inc = 1)
        {
            throw new NotImplementedException();
        }

        internal virtual bool ResetEndUserItems(bool triggerDBReset = false)
        {
            throw new NotImplementedException();
        }

        internal virtual bool ResetAdminUserItems(bool triggerDBReset = false)
        {
            throw new NotImplementedException();
        }


        internal virtual int GetEndUserItems()
        {
            throw new NotImplementedException();
        }

        internal virtual int GetEndUserActions()
        {
            throw new NotImplementedException();
        }

        internal virtual int GetAdminUserItems()
        {
            throw new NotImplementedException();
        }

        internal virtual bool CanInitEndUserData(string activationKey, out string errorMsg)
        {
            throw new NotImplementedException();
        }

        internal virtual bool ResetEUL(Func<CItem, bool> reset, CItem item)
        {
            throw new NotImplementedException();
        }

        internal virtual bool ResetAUL(Func<CItem, bool> reset, CItem item)
        {
            throw new NotImplementedException();
        }

        internal virtual DateTime GetEndUserPeriod()
        {
            throw new NotImplementedException();
        }

        internal virtual DateTime GetAdminUserPeriod()
        {
            throw new NotImplementedException();
        }

        protected static void _CopyCustomerData(LicInfo fromLic, LicInfo toLic)
        {
            // The type pattern also acts as a null check, so a null fromLic leaves toLic
            // untouched. Each field is overwritten only when the source value is non-empty, so
            // blank input never erases existing customer data.
            if (fromLic is LicInfo lic)
            {
                toLic.Company =     !string.IsNullOrEmpty(lic.Company) ? lic.Company : toLic.Company;
                toLic.FirstName =   !string.IsNullOrEmpty(lic.FirstName) ? lic.FirstName : toLic.FirstName;
                toLic.LastName =    !string.IsNullOrEmpty(lic.LastName) ? lic.LastName : toLic.LastName;
                toLic.MailAddress = !string.IsNullOrEmpty(lic.MailAddress) ? lic.MailAddress : toLic.MailAddress;
                toLic.Street =      !string.IsNullOrEmpty(lic.Street) ? lic.Street : toLic.Street;
                toLic.ZIPCode =     !string.IsNullOrEmpty(lic.ZIPCode) ? lic.ZIPCode : toLic.ZIPCode;
                toLic.City =        !string.IsNullOrEmpty(lic.City) ? lic.City : toLic.City;
                toLic.Country =     !string.IsNullOrEmpty(lic.Country) ? lic.Country : toLic.Country;
            }
        }

        protected static bool _SetExpiry(LicInfo lic, DateTime expireOn)
        {
            // Only the Kind is changed to Utc; the clock value is not converted. RemainingDays is
            // computed from the unmodified argument.
            lic.ExpiresOn = DateTime.SpecifyKind(expireOn, DateTimeKind.Utc);
            lic.RemainingDays = _GetRemainingDays(expireOn);
            // Zero remaining days, an expiry today, still counts as valid; only a negative count
            // marks the license expired.
            bool expired = lic.RemainingDays < 0;
            lic.Expired = expired;
            return expired;
        }

        protected static int _GetRemainingDays(DateTime expiry)
        {
            // MinValue and MaxValue map to fixed values, so an unset expiry always counts as
            // expired and an unlimited one never does.
            if (expiry == DateTime.MinValue)
                return -1000;
            
            if (expiry == DateTime.MaxValue)
                return 1000;

            // The cast truncates toward zero and the expiry may carry a time of day. Noon tomorrow
            // gives 1.5, which becomes 1. Noon yesterday gives -0.5, which becomes 0, so that
            // license is not yet expired.
            return (int) expiry.Subtract(DateTime.Today).TotalDays;
        }

        protected static void _SetMntUntil(LicFull lic, DateTime until)
        {
            // As in _SetExpiry, only the Kind is set to Utc; the value is kept.
            lic.MntUntil = DateTime.SpecifyKind(until, DateTimeKind.Utc);
        }

        protected static void _AddLicFeatures(LicInfo lic)
        {
            // Parses the existing feature string, adds four features to it and writes it back, so
            // features already present stay.
            LicFeatures feat = LicFeatures.Create(lic.Features);
            feat.Add(LicenseFeature.ReadOnly).Add(LicenseFeature.Full).Add(LicenseFeature.Trial).Add(LicenseFeature.Maintenance);
            lic.Features = feat.AsFeatureString();
        }

        protected static void _AddLicFeature(LicInfo lic, LicenseFeature feature)
        {
            // Same round trip as _AddLicFeatures, but for a single feature.
            LicFeatures feat = LicFeatures.Create(lic.Features).Add(feature);
            lic.Features = feat.AsFeatureString();
        }

        //----------------------------------------------------------------------------------------------------------------
        // Individual Implementations
        //
        protected static string _MaxMinor(int minor)
        {
            // The assertion flags values outside 0..99, but execution still continues into the
            // checks below.
            Log.ASR.DbgAssertFormat(minor >= 0 && minor < 100, "Unexpected minor version {0}", minor);
            if (minor < 0)
                return "0";

            if (minor < 10)
                return "09";

            if (minor < 100)
            {
                // Rounds up to the last minor in its block of ten: 37 gives 3, then 39. Values
                // below 10 give the two-digit "09", negatives give "0", and 100 or more are
                // returned unchanged.
                int val = minor / 10;
                val = val * 10 + 9;
                return val.ToString();
            }

            return (minor).ToString();
        }
    }
}
