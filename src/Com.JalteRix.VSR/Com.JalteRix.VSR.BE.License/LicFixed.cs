/*
 * Builds a license from an INI source and vouches for it only if it carries a valid signature and
 * lists both the running product's major version and this machine. Both constructors call _Init.
 * _Init first reads every License and Customer field into a LicDemo or LicFull, then runs the
 * signature, version and machine checks in that order. The first failed check downgrades that same
 * object to Invalid and puts the message in Comment. ReadLicense hands back that object and its
 * error, while the per-user checks accept every request.
 */
using System;

using Com.JalteRix.Util.INI;
using Crypto = Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;


namespace Com.JalteRix.VSR.BE.License
{
    internal class LicFixed : LicCode
    {

        /// <summary>
        /// Default UserLimit when the INI has no UserLimit entry; UsersRemaining in turn defaults
        /// to the resulting limit.
        /// </summary>
        private static readonly int _featureBorder = 5;
        /// <summary>
        /// Verification key handed to CryptoDSA.CheckSignature by _CheckSignature; this class only
        /// reads it.
        /// </summary>
        private static readonly string verifkey =
@"BgIAAAAiAABEU1MxAAQAAM/13Z2w+Wxn13dsiAzNqyFRi6Q+6NPotPVoGOv3byKm+M92Tf3JkEiQ
b+oCZ4SAWfp/9hXjOTs2XKF/yOoIfpDVcCgCjfb6CeDRcDBEkwYN5kuFwlg93Gwh+eeYp3ewZWrx
ZkakVNSQH2UC5QMJod5XpE0VX4hv0aaxAKQMdcnRw0vGeOnnBIXbyPLxqBvTdOwNRI+t0vWBaLvB
9MDh2H8rZ7UJ0YHO20lefJmzcPbJvjvTaFposlCNSj2m9u/TCWgoU4GKXDP50mb+2AopvGhXKNsV
BA0v/sjVuCR9ty4t0255OrundefdJMXfhbodJBYJKk1pQvUFE0FNUiz0c3Pdws/e9XoGBKb0hpWD
Wit30kyBSk2T4vVKwTeVVrh0a2nlU7B3LZnLZeIQtKM4npV54fjymPWkENABRxBneSxTTDANJqVK
LujFeD6LTfm5Trxm5ekpbquUv1AyEbHfT6t2V1jVR/Yo6lNP6h2UqLhZsDFHFZGe2QiJzjm+zMII
UwL7JkAqKXsd8FQhsVKKhh2rAVV7YQEAAA1AHTxpJs8Hx3kKdegPydUOwPDI";

        // Private
        private LicInfo _lic = null;
        /// <summary>
        /// Empty when every check passed; otherwise the text that ReadLicense republishes through
        /// LastError.
        /// </summary>
        private string _error = "";


        public LicFixed(Version myVersion, string myMachine, string path)
            : base()
        {
            // Both file loading and _Init run inside this try, so a missing file, a parse error or
            // an exception from the checks yields a built-in Invalid license instead of leaving
            // _lic null.
            try
            {
                IINI ini = WinHelper.CreateINIFromFile(path, '#');

                _Init(ini, myVersion, myMachine);
            }
            catch (Exception e)
            {
                _error = String.Format("Failed to load fixed license from file '{0}': {1}", path, e.Message);
                LastError = _error;

                RuntimeFeedback.ErrorEvent(_error);
                _lic = _CreateErrorLicense(_error);
            }
        }

        /// <summary>
        /// Unlike the path overload, exceptions from _Init reach the caller here and no error
        /// license is substituted.
        /// </summary>
        public LicFixed(IINI ini, Version myVersion, string myMachine)
            : base()
        {
            _Init(ini, myVersion, myMachine);
        }

        internal override LicInfo ReadLicense()
        {
            // Copies the stored error into LastError on each read, because _CreateLicense clears
            // LastError while the license is built.
            LastError = _error;
            return _lic;
        }

        internal override bool CheckUserLicense(LicenseModule mod, LicInfo currLic, string username, bool enable = false)
        {
            // Returns true for every module, license and user, so this type does not enforce
            // per-user limits.
            return true;
        }

        internal override bool ExistUserLicense(LicenseModule mod, LicInfo currLic, string username)
        {
            return true;
        }


        // ------------------ Private Init helper Methods ------------------

        private void _Init(IINI ini, Version myVersion, string myMachine)
        {
            // The license is built before validation so that a failed check still keeps the parsed
            // fields; _MakeErrorLicense changes only the type and Comment.
            _lic = _CreateLicense(ini);
            _error = _CheckLicense(ini, myVersion, myMachine);
            if (!String.IsNullOrEmpty(_error))
            {
                _MakeErrorLicense(_lic, _error);
            }

            // Runs whether or not the checks passed, recording the running version on any full
            // license.
            if (_lic is LicFull)
            {
                (_lic as LicFull).MntVersion = myVersion.ToString();
            }
        }

        private static LicInfo _CreateErrorLicense(string error)
        {
            var errorL = new LicFull();

            errorL.DisplayName = "built-in error license";
            errorL.Created = DateTime.Now;
            _MakeErrorLicense(errorL, error);

            return errorL;
        }
        /// <summary>
        /// Marks a license Invalid in place and reuses Comment to carry the reason.
        /// </summary>
        private static void _MakeErrorLicense(LicInfo lic, string error)
        {
            lic.LicenseType = LicenseTypes.Invalid;
            lic.Comment = error;
        }

        private LicInfo _CreateLicense(IINI ini)
        {
            LastError = "";
            LicenseTypes ltype;
            // Case-insensitive parse; a missing or unknown LicenseType falls back to Standard, and
            // only Demo selects LicDemo.
            bool isOK = Enum.TryParse(ini.GetString("License", "LicenseType", ""), true, out ltype);
            if (!isOK)
            {
                ltype = LicenseTypes.Standard;
            }

            LicInfo newLic = null;
            if (ltype == LicenseTypes.Demo)
            {
                newLic = new LicDemo();
            }
            else
            {
                newLic = new LicFull();
            }

            // The default expiry lies 100 days in the past, so a license without ExpiresOn ends up
            // with a past expiry date.
            DateTime minDate = DateTime.UtcNow.AddDays(-100);   // cannot use DateTime.MinValue or Max; conversion to local time fails

            newLic.LicenseType = ltype;
            newLic.DisplayName = ini.GetString("License", "DisplayName", ini.Name);
            // SpecifyKind only relabels the parsed values as UTC without shifting them, so the INI
            // dates are taken to be UTC already.
            DateTime created = ini.GetDateTime("License", "Created", DateTime.UtcNow);
            newLic.Created = DateTime.SpecifyKind(created, DateTimeKind.Utc);
            DateTime expires = ini.GetDateTime("License", "ExpiresOn", minDate);
            newLic.ExpiresOn = DateTime.SpecifyKind(expires, DateTimeKind.Utc);
            // GetLong results are narrowed with an int cast. Example: with neither UserLimit nor
            // UsersRemaining present, UserLimit is 5 and UsersRemaining is 5.
            newLic.UserLimit = (int)ini.GetLong("License", "UserLimit", _featureBorder);
            newLic.UsersRemaining = (int)ini.GetLong("License", "UsersRemaining", newLic.UserLimit);
            newLic.Features = ini.GetString("License", "Features", "");
            newLic.WebsLimit = (int)ini.GetLong("License", "WebsLimit", 0);
            // A positive WebsLimit adds the Web feature to the Features string just read; zero or
            // a negative value leaves it unchanged.
            if (newLic.WebsLimit > 0)
            {
                _AddLicFeature(newLic, LicenseFeature.Web);
            }
            newLic.MailAddress = ini.GetString("Customer", "MailAddress", "");
            newLic.FirstName = ini.GetString("Customer", "FirstName", "");
            newLic.LastName = ini.GetString("Customer", "LastName", "");
            newLic.Company = ini.GetString("Customer", "Company", "");
            newLic.Street = ini.GetString("Customer", "Street", "");
            newLic.ZIPCode = ini.GetString("Customer", "ZIPCode", "");
            newLic.City = ini.GetString("Customer", "City", "");
            newLic.Country = ini.GetString("Customer", "Country", "");

            // Expiry and feature flags are derived only after all fields are set, and MntUntil
            // below copies the final ExpiresOn.
            _SetExpiry(newLic);
            _AddLicFeatures(newLic);

            if (newLic is LicFull)
            {
                (newLic as LicFull).MntUntil = DateTime.SpecifyKind(newLic.ExpiresOn, DateTimeKind.Utc);
            }
            // TrialDays defaults to 30 when the INI gives none.
            if (newLic is LicDemo)
            {
                (newLic as LicDemo).TrialDays = (int)ini.GetLong("License", "TrialDays", 30);
            }

            return newLic;
        }

        /// <summary>
        /// Passes the stored expiry to the two-argument _SetExpiry, then sets Expired when
        /// RemainingDays is negative; the returned flag is ignored by _CreateLicense.
        /// </summary>
        private static bool _SetExpiry(LicInfo newLic)
        {
            DateTime expiryDate = newLic.ExpiresOn;     // UTC
            _SetExpiry(newLic, expiryDate);
            newLic.Expired = newLic.RemainingDays < 0;

            return newLic.Expired;
        }

        /// <summary>
        /// The checks run in the order signature, version, machine and stop at the first failure.
        /// An empty string means all passed, and the version or machine message names the value
        /// that was not listed.
        /// </summary>
        private static string _CheckLicense(IINI ini, Version myVersion, string myMachine)
        {
            string err = _CheckSignature(ini);
            if (!String.IsNullOrEmpty(err))
            {
                return err;
            }
            if (!_CheckVersion(ini.GetStringCollection("License", "Versions", true), myVersion))
            {
                return String.Format("Product version: {0}", myVersion);
            }
            if (!_CheckMachine(ini.GetStringCollection("License", "Machines", true), myMachine))
            {
                return String.Format("Machine name: {0}", myMachine);
            }

            return String.Empty;
        }

        private static string _CheckSignature(IINI ini)
        {
            // Sig1 holds the signature; an empty or absent value is reported as missing without
            // calling the verifier.
            string sig = ini.GetString("Signature", "Sig1", "");
            if (!String.IsNullOrEmpty(sig))
            {
                // Verifies Sig1 against the INI contents as serialized by SerializeContents with
                // the Signature section named, using verifkey.
                if (!Crypto.CryptoDSA.CheckSignature(ini.SerializeContents(true, true, "Signature"), sig, verifkey))
                {
                    return  "Signature invalid";
                }

                return "";
            }

            return "Signature missing.";
        }

        /// <summary>
        /// Compares only the part before the first dot with the running major version. Example:
        /// version 4.1.0 against Versions '3.0' and '4.2' compares '4' with '4' and returns true;
        /// blank entries are skipped and an empty list fails.
        /// </summary>
        private static bool _CheckVersion(string[] versions, Version myVer)
        {
            string myMajor = myVer.Major.ToString();

            foreach (string verstr in versions)
            {
                if (String.IsNullOrWhiteSpace(verstr))
                {
                    continue;
                }
                string[] versplit = verstr.Split('.');
                if (myMajor.Equals(versplit[0]))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Needs an exact, case-insensitive match of the whole machine name; an empty Machines list
        /// rejects every machine.
        /// </summary>
        private static bool _CheckMachine(string[] machines, string myMachine)
        {
            foreach (string machname in machines)
            {
                if (myMachine.Equals(machname, StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

    }
}
