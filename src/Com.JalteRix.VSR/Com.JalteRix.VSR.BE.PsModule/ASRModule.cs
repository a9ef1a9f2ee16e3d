/*
 * Helpers for the backend PowerShell cmdlets: building ErrorRecords, checking elevation, applying
 * changes with an optional service restart, and loading and reporting the license. A single AppEnv
 * is created lazily from the local-machine registry and cached, and every INI, license-folder and
 * proxy lookup here goes through it. LoadLicense must run InitFIPS and InitLicense before
 * LicenseOperations.ReadLicense, because those two calls set the static CryptoFactory and
 * LicenseOperations settings. WriteLicenseStatus prints license status as text lines, and
 * GetLicenseStatusObject returns it as a dictionary. Both pass the license through
 * _IsLicenseUsable first and warn at the same thresholds: under 100 days left and fewer than 3
 * free user licenses.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.License;
using System;
using System.Collections.Generic;
using System.IO;
using System.Management.Automation;

namespace Com.JalteRix.VSR.BE.PsModule
{
    static class ASRModule
    {
        #region PowerShell cmdlet/script class helpers

        internal const int TIMEOUT = 5000;

        internal const string USERDISABLED = " (disabled)";

        /// <summary>
        /// Flattens the exception and its inner exceptions into one string and passes it as the
        /// record's errorId. The exception's Source becomes the target object.
        /// </summary>
        internal static ErrorRecord CreateErrorRecord(Exception ex)
        {
            string msg = ILog.GetInnerExceptionsString(ex, "", "", false, false);
            return new ErrorRecord(ex, msg, ErrorCategory.NotSpecified, ex.Source);
        }

        /// <summary>
        /// Wraps the ID in a plain Exception, so the record's message and its errorId are the same
        /// string, with no target object.
        /// </summary>
        internal static ErrorRecord CreateErrorRecord(string errorID)
        {
            return new ErrorRecord(new Exception(errorID), errorID, ErrorCategory.NotSpecified, null);
        }

        #endregion

        #region Initialize Backend

        /// <summary>
        /// Null until the first GetAppEnv call, then reused for the lifetime of the AppDomain. A
        /// later change of service variant does not rebuild it.
        /// </summary>
        private static AppEnv _appEnv = null;

        static internal string GetServiceName()
        {
            // The variant is set before it is read, so the returned name matches the variant that
            // GetAppEnv uses for its registry paths.
            AppStrings.SetServiceVariant();
            return AppStrings.Variant.ServiceName;
        }

        internal static void RegisterServerModel()
        {
            Generated.Register(false);
        }

        #endregion

        #region PowerShell Cmdlet

        /// <summary>
        /// Returns at once for an elevated process. Otherwise ThrowTerminatingError stops the
        /// calling cmdlet, so nothing after this call in the caller runs.
        /// </summary>
        internal static void CheckAdminPrivileges(Cmdlet cmdlet)
        {
            if (WinHelper.IsElevated()) return;
            ErrorRecord error = new ErrorRecord(
                                    new UnauthorizedAccessException("Access is denied: Administrative privileges are required to execute."),
                                    "ScriptRunnerSettings",
                                    ErrorCategory.PermissionDenied,
                                    null);
            cmdlet.ThrowTerminatingError(error);
        }

        /// <summary>
        /// Lazy initializer behind every INI and license-folder lookup in this class.
        /// </summary>
        internal static AppEnv GetAppEnv()
        {
            if (_appEnv == null)
            {
                AppStrings.SetServiceVariant();
                // Sets the service variant before construction, so the registry keys under HKLM
                // come from AppStrings.Variant.Registry and Registry32.
                _appEnv = new AppEnv(new INIRegistry(INIRegistry.RegistryHive.LocalMachine,AppStrings.Variant.Registry,AppStrings.Variant.Registry32));
            }
            return _appEnv;
        }

        /// <summary>
        /// Reads ForceFIPS from the General INI section, defaulting to false, and returns that
        /// value.
        /// </summary>
        internal static bool InitFIPS()
        {
            bool forceFIPS = GetAppEnv().INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.ForceFIPS, false);
            // CryptoFactory.FIPS140 is only ever switched on here. An INI value of false leaves
            // any earlier setting as it is.
            if (forceFIPS)
            {
                CryptoFactory.FIPS140 = forceFIPS;
            }

            return forceFIPS;
        }

        internal static void InitOutput(Cmdlet cmdlet)
        {
            // Routes RuntimeFeedback events to console output, so backend progress messages reach
            // the PowerShell host.
            RuntimeFeedback.SetEventCallbacks(WinHelper.GetConsoleOutFeedback());
        }

        /// <summary>
        /// Chooses one of three outcomes. With nothing changed it only writes a verbose note, even
        /// when -Restart is given. With -Restart it restarts the service. Otherwise it warns that a
        /// restart is still needed.
        /// </summary>
        internal static void EndProcessWithRestart(
            Cmdlet cmdlet,
            SwitchParameter Restart,
            bool changed = true,
            bool terminateOnErrors = false)
        {
            try
            {
                if (!changed)
                {
                    cmdlet.WriteVerbose("No changes to apply.");
                }
                else if (Restart.IsPresent)
                {
                    cmdlet.WriteVerbose("Applying changes...");
                    ServiceHelper.RestartService(cmdlet);
                }
                else
                {
                    cmdlet.WriteWarning(
                        string.Format("Changes will only take effect after restarting the {0}.",GetServiceName()));
                }
            }
            catch (Exception e)
            {
                // With terminateOnErrors the bare throw rethrows the exception with its original
                // stack. Otherwise the failure becomes a non-terminating error and the cmdlet
                // carries on.
                if (terminateOnErrors)
                {
                    throw;
                }
                else
                {
                    cmdlet.WriteError(ASRModule.CreateErrorRecord(e));
                }
            }
        }

        #endregion

        #region License handling

        /// <summary>
        /// Copies license settings from the cached AppEnv into the static LicenseOperations fields.
        /// It must run before LicenseOperations.ReadLicense, as LoadLicense does.
        /// </summary>
        internal static void InitLicense()
        {
            LicenseOperations.Reset = true;

            LicenseOperations.LICFIXED = GetAppEnv().INI.GetBool(AppStrings.INI.General.Section, AppStrings.INI.General.LicFixed, false);

            // The LicFixed INI flag chooses between two file names, AppStrings.LicFixed and
            // AppStrings.LicFile, both inside the license folder.
            if (LicenseOperations.LICFIXED)
            {
                LicenseOperations.LicenseFile = Path.Combine(GetAppEnv().GetLicenseFolder(), AppStrings.LicFixed);
            }
            else
            {
                LicenseOperations.LicenseFile = Path.Combine(GetAppEnv().GetLicenseFolder(), AppStrings.LicFile);
            }

            LicenseOperations.FORCENORMALIZE = GetAppEnv().GetLicensedUserMode();

            LicenseOperations.InternetProxy = GetAppEnv().GetInternetProxy();

            LicenseOperations.LICTEST = GetAppEnv().GetTestFlag(AppStrings.INI.Test.LicTest, false);
        }

        /// <summary>
        /// Without a cmdlet this never throws and may return null or an Invalid license. Callers in
        /// that mode must check the result themselves.
        /// </summary>
        internal static LicInfo LoadLicense(Cmdlet cmdlet = null)
        {
            // FIPS mode is set before the license is read, so the crypto setting is already in
            // place for ReadLicense.
            InitFIPS();
            InitLicense();
            string error = String.Empty;
            LicInfo _LicMeta = LicenseOperations.ReadLicense(null, out error);

            // ThrowTerminatingError does not return. So when a cmdlet is given, CheckLicense below
            // only ever sees a non-null license whose type is not Invalid.
            if (null == _LicMeta || _LicMeta.LicenseType == LicenseTypes.Invalid)
            {
                if (null != cmdlet)
                {
                    cmdlet.ThrowTerminatingError(new ErrorRecord(new Exception(error), "Error loading license", ErrorCategory.NotInstalled, null));
                }
            }

            if (null != cmdlet)
            {
                // Called for the maintenance warnings it writes to the cmdlet.
                CheckLicense(_LicMeta, cmdlet);
            }

            return _LicMeta;
        }

        /// <summary>
        /// Returns true only when maintenance is current. Any license that is not a LicFull,
        /// including a null one (the as cast gives null), returns true straight away.
        /// </summary>
        internal static bool CheckLicense(LicInfo lic, Cmdlet cmdlet = null)
        {
            LicFull licF = lic as LicFull;
            if (null == licF)
            {
                // Evaluation license
                return true;
            }

            bool retval = false;

            DateTime mdFrom = new DateTime(2000, 1, 1);

            DateTime md = licF.MntUntil;

            // A MntUntil on or before the fixed cutoff date counts as no maintenance at all, not
            // as expired maintenance.
            if (licF.MntUntil <= mdFrom)
            {
                if (null != cmdlet)
                {
                    cmdlet.WriteWarning("No product maintenance!");
                }
            }
            else if (licF.MntUntil < DateTime.Today)
            {
                if (null != cmdlet)
                {
                    cmdlet.WriteWarning("Product maintenance expired since " + licF.MntUntil.AddDays(1).ToShortDateString() + "!");
                }
            }
            else
            {
                retval = true;
            }

            return retval;
        }

        /// <summary>
        /// Shared gate for both status writers. It writes a non-terminating error and returns
        /// false, so callers can simply return.
        /// </summary>
        static bool _IsLicenseUsable(Cmdlet cmdlet, LicInfo lic)
        {
            // check for failed license
            if (lic.LicenseType == LicenseTypes.Invalid)
            {
                cmdlet.WriteError(new ErrorRecord(new Exception(lic.Comment), "License error", ErrorCategory.LimitsExceeded, null));
                return false;
            }
            
            // check for unregistered evaluation license
            if (lic is LicDemo && !lic.RT_Registered)
            {
                cmdlet.WriteObject(String.Format("Offline ID4:    {0}",lic.HWID));
                string already=
                    "The Evaluation license has not been registered yet. "+
                    "Start the Admin App to register a 30-days evaluation license, "+
                    "or enter a valid license key with the Initialize-AsrLicense cmdlet. "+
                    "You can obtain offline license keys for this machine if it does not have an online connection. "+
                    "In this case please send us the 'Offline ID4'.";
                cmdlet.WriteError(new ErrorRecord(new Exception(already),
                            "License not registered", ErrorCategory.ResourceUnavailable, null));
                return false;
            }

            return true;
        }
        /// <summary>
        /// Produces "&lt;licensed product&gt; v&lt;version&gt; on &lt;machine name&gt;".
        /// </summary>
        internal static string GetLicProductString(LicInfo lic)
        {
            Version v = GetASRSettings.GetASRVersion();

            string machine = Environment.MachineName;

            string lp = lic.GetLicensedProduct();
            return string.Format("{0} v{1} on {2}", lp, v, machine);
        }

        /// <summary>
        /// Column where serial-number suffixes start in _WriteWithSerNo output.
        /// </summary>
        private static int _SERNOINDENT_ = 60;
        /// <summary>
        /// Shown in place of a serial number for features of any license that is not a LicFull.
        /// </summary>
        private static string _EVAL_ = "-EVAL-";

        private static void _WriteWarning(Cmdlet cmdlet, string headline, string warning)
        {
            cmdlet.WriteObject(headline);
            cmdlet.WriteWarning(warning);
        }

        /// <summary>
        /// Pads msg with spaces up to _SERNOINDENT_ and then appends " (serno[, add])". For
        /// example, a 45-character msg gets 15 spaces. A msg of 60 or more characters gets no
        /// padding, and the suffix follows directly. With an empty serno only msg plus "." is
        /// written.
        /// </summary>
        private static void _WriteWithSerNo(Cmdlet cmdlet, string msg, string serno, string add = "")
        {
            string outMsg = msg;
            if(!string.IsNullOrEmpty(serno))
            {
                int w = _SERNOINDENT_ - msg.Length;
                if(w > 0)
                {
                    outMsg += new string(' ', w);
                }
                outMsg += " (" + serno;
                if (!string.IsNullOrEmpty(add))
                {
                    outMsg += ", " + add;
                }
                outMsg += ")";
            }
            cmdlet.WriteObject(outMsg + ".");
        }

        /// <summary>
        /// Writes lines in this order: license type, validity, owner, Offline ID4, maintenance,
        /// users (only while not expired), then feature lines. If the license is neither LicFull
        /// nor LicDemo, the type and validity lines are skipped.
        /// </summary>
        internal static void WriteLicenseStatus(Cmdlet cmdlet, LicInfo lic)
        {
            if (null == lic)
                throw new Exception("not licensed");

            // The reasons were already written as errors by _IsLicenseUsable, so this just stops.
            if (!_IsLicenseUsable(cmdlet, lic))
                return;

            LicFull licF = lic as LicFull;
            DateTime mdFrom = new DateTime(2000, 1, 1);

            if (lic is LicFull)
            {
                // licF.Initialized appears after the serial number inside the parentheses.
                _WriteWithSerNo(cmdlet, string.Format("License:        Full license, {0}-User", lic.UserLimit), licF.SerNoBase, licF.Initialized);
                if (lic.IsOEM())
                    _WriteWithSerNo(cmdlet, "                "+lic.GetLicensedOEMProduct(), lic.SerNoOEM);
                string InitInfo =   licF.InitNotes;
                // Passing an empty msg with the notes as serno prints 60 spaces and then "
                // (notes)." on its own line.
                if(!string.IsNullOrEmpty(InitInfo))
                    _WriteWithSerNo(cmdlet,"", InitInfo);
                if (lic.Expired)
                {
                    _WriteWarning(cmdlet, "Valid until:", string.Format("License has expired since {0}!", lic.ExpiresOn.ToShortDateString()));
                }
                else
                {
                    cmdlet.WriteObject(string.Format("Valid until:    {0}", lic.ExpiresOn.ToShortDateString()));
                    // The warning starts when fewer than 100 days remain.
                    if (lic.RemainingDays < 100)
                    {
                        cmdlet.WriteWarning(string.Format("License will expire in {0} days.", lic.RemainingDays));
                    }
                }
            }
            else if (lic is LicDemo)
            {
                LicDemo licD = lic as LicDemo;
                cmdlet.WriteObject(string.Format("License:        Evaluation license, {0}-User, for {1} days.", lic.UserLimit, licD.TrialDays)); ;
                if (lic.Expired)
                {
                    _WriteWarning(cmdlet, "Valid until:", "Evaluation period has expired!");
                }
                else
                {
                    _WriteWarning(cmdlet, "Valid until:", string.Format("Evaluation period: {0} days left.", lic.RemainingDays));
                }
            }

            cmdlet.WriteObject(String.Format("Licensed for:   {0}",lic.RT_LicOwner));
            cmdlet.WriteObject(String.Format("Offline ID4:    {0}",lic.HWID));

            if (lic is LicFull)
            {
                DateTime md = licF.MntUntil;

                // Uses the same three maintenance cases as CheckLicense, but with a headline
                // before each warning and the maintenance serial number on the valid line.
                if (licF.MntUntil <= mdFrom)
                {
                    _WriteWarning(cmdlet, "Maintenance:", "No product maintenance!");
                }
                else if (licF.MntUntil < DateTime.Today)
                {
                    _WriteWarning(cmdlet, "Maintenance:", "Product maintenance expired since " + licF.MntUntil.AddDays(1).ToShortDateString() + "!");
                }
                else
                {
                    _WriteWithSerNo(cmdlet, "Maintenance:    Product maintenance until " + licF.MntUntil.ToShortDateString(), licF.SerNoMNT);
                    if (licF.MntUntil < DateTime.Today.AddDays(100))
                    {
                        // Truncates to whole days. A MntUntil 40 days ahead gives 40 and triggers
                        // the warning, because 40 is below 100.
                        int days = (int)(licF.MntUntil - DateTime.Today).TotalDays;
                        cmdlet.WriteWarning("Product maintenance will expire in " + days + " days!");
                    }
                }
            }

            // User counts are hidden for an expired license.
            if (!lic.Expired)
            {
                // Assigned users are derived, not stored: a 25-user limit with 5 remaining reports
                // 20 assigned.
                int count = lic.UserLimit-lic.UsersRemaining;
                cmdlet.WriteObject(string.Format("Licensed users: {0}-User license, {1} licensed users assigned.", lic.UserLimit, count));

                // Zero or negative remaining counts mean every license is used. Only 1 or 2
                // remaining get the low-stock warning.
                if (lic.UsersRemaining <= 0)
                {
                    _WriteWarning(cmdlet, "Licensed users:", "All user licenses assigned, no more user licenses available!");
                }
                else if (lic.UsersRemaining < 3)
                {
                    _WriteWarning(cmdlet, "Licensed users:", string.Format("Licensed users: Only {0} user licenses left to assign to new users!", lic.UsersRemaining));
                }
                // The self-service line appears only for a positive limit. A LicFull shows its
                // SerNoEndUser; any other type shows the -EVAL- marker.
                if (lic.EndUserLimit > 0)
                {
                    if(lic is LicFull)
                        _WriteWithSerNo(cmdlet, string.Format("Self-Service:   {0} licenses", lic.EndUserLimit), licF.SerNoEndUser);
                    else
                        _WriteWithSerNo(cmdlet, string.Format("Self-Service:   {0} licenses", lic.EndUserLimit), _EVAL_);
                }
                if (lic.ActionLimit > 0)
                    cmdlet.WriteObject(string.Format("Actions:        {0}.", lic.ActionLimit));
            }

            if (!string.IsNullOrEmpty(lic.Features))
            {
                // The Features string is parsed once, and each of the four connector features is
                // checked against the result.
                LicFeatures lf1 = Com.JalteRix.VSR.Base.Services.LicFeatures.Create(lic.Features);
                if (lf1.HasFeature(LicenseFeature.WebService))
                {
                    // Micro connections are appended as "+N": a WebsLimit of 5 with a
                    // WebsMicroLimit of 2 prints "5+2".
                    string mc = lic.WebsMicroLimit > 0 ? string.Format("+{0}", lic.WebsMicroLimit) : "";
                    if (lic is LicFull)
                        _WriteWithSerNo(cmdlet, string.Format("WebSvc Connector:      active, {0}{1} inbound connections", lic.WebsLimit, mc), licF.SerNoWebS);
                    else
                        _WriteWithSerNo(cmdlet, string.Format("WebSvc Connector:      active, {0}{1} inbound connections", lic.WebsLimit, mc), _EVAL_);
                }
                if (lf1.HasFeature(LicenseFeature.MSSQLConnect))
                {
                    if (lic is LicFull)
                        _WriteWithSerNo(cmdlet, "SQL-DB Connector:      active", licF.SerNoSQL);
                    else
                        _WriteWithSerNo(cmdlet, "SQL-DB Connector:      active", _EVAL_);
                }
                if (lf1.HasFeature(LicenseFeature.EMailIn))
                {
                    if (lic is LicFull)
                        _WriteWithSerNo(cmdlet, string.Format("EMail-In Connector:    active, {0} inbound connections", lic.EmailInLimit), licF.SerNoMail);
                    else
                        _WriteWithSerNo(cmdlet, string.Format("EMail-In Connector:    active, {0} inbound connections", lic.EmailInLimit), _EVAL_);
                }
                if(lf1.HasFeature(LicenseFeature.PWSConnect))
                {
                    if (lic is LicFull)
                        _WriteWithSerNo(cmdlet, "PasswordSvr Connector: active", licF.SerNoPWS);
                    else
                        _WriteWithSerNo(cmdlet, "PasswordSvr Connector: active", _EVAL_);
                }
            }
        }

        /// <summary>
        /// Dictionary keys used by GetLicenseStatusObject. Only keys whose conditions hold are
        /// added, so consumers must allow for missing entries.
        /// </summary>
        private static string _LIC_LICENSE_ = "License";
        private static string _LIC_LICENSESERNO_ = "LicenseSerNo";
        private static string _LIC_VALIDINIT_ = "ValidInit";

        private static string _LIC_VALIDUNTIL_ = "ValidUntil";
        private static string _LIC_EXPIRED_ = "Expired";
        private static string _LIC_DAYSLEFT_ = "DaysLeft";

        private static string _LIC_PRODUCT_ = "Product";
        private static string _LIC_PRODUCTSERNO_ = "ProductSerNo";

        private static string _LIC_OWNER_ = "Owner";
        private static string _LIC_OFFLINEID_ = "OfflineID";

        private static string _LIC_MNTEXPIRED_ = "MaintenanceExpired";
        private static string _LIC_MNTSERNO_ = "MaintenanceSerNo";
        private static string _LIC_MNTUNTIL_ = "MaintenanceUntil";

        private static string _LIC_USERSMSG_ = "LicensedUsersMsg";
        private static string _LIC_USERS_ = "LicensedUsers";
        private static string _LIC_USERSASSIGNED_ = "AssignedUsers";

        private static string _LIC_ENDUSERS_ = "SelfServiceUsers";
        private static string _LIC_ENDUSERSERNO_ = "SelfServiceSerNo";
        private static string _LIC_ENDUSERMSG_ = "SelfServiceMsg";
        private static string _LIC_ACTIONS_ = "Actions";

        private static string _LIC_FEATWEB_ = "WebSvcConnect";
        private static string _LIC_FEATWEBSERNO_ = "WebSvcConnectSerNo";
        private static string _LIC_FEATWEBMSG_ = "WebSvcConnectMsg";

        private static string _LIC_FEATSQL_ = "SQLConnect";
        private static string _LIC_FEATSQLSERNO_ = "SQLConnectSerNo";
        private static string _LIC_FEATSQLMSG_ = "SQLConnectMsg";

        private static string _LIC_FEATMAIL_ = "MailConnect";
        private static string _LIC_FEATMAILSERNO_ = "MailConnectSerNo";
        private static string _LIC_FEATMAILMSG_ = "MailConnectMsg";

        private static string _LIC_FEATPWS_ = "PWSConnect";
        private static string _LIC_FEATPWSSERNO_ = "PWSConnectSerNo";
        private static string _LIC_FEATPWSMSG_ = "PWSConnectMsg";

        /// <summary>
        /// Builds the same information as WriteLicenseStatus as key/value pairs, with warnings sent
        /// through WriteWarning instead of printed lines. It returns null when _IsLicenseUsable
        /// fails.
        /// </summary>
        internal static object GetLicenseStatusObject(Cmdlet cmdlet, LicInfo lic)
        {
            if (null == lic)
                throw new Exception("not licensed");

            if (!_IsLicenseUsable(cmdlet, lic))
                return null;

            var info = new Dictionary<string, object>();

            LicFull licF = lic as LicFull;
            DateTime mdFrom = new DateTime(2000, 1, 1);
            
            if (lic is LicFull)
            {
                info[_LIC_LICENSE_] = string.Format("Full license, {0}-User", lic.UserLimit);
                if(!string.IsNullOrEmpty(licF.SerNoBase))
                    info[_LIC_LICENSESERNO_] = licF.SerNoBase;
                if(!string.IsNullOrEmpty(licF.Initialized))
                    info[_LIC_VALIDINIT_] = licF.Initialized;
                if (!string.IsNullOrEmpty(licF.InitNotes))
                    info[_LIC_VALIDINIT_] += " ("+licF.InitNotes+")";

                info[_LIC_EXPIRED_] = lic.Expired;
                info[_LIC_VALIDUNTIL_] = lic.ExpiresOn;
                // DaysLeft is forced to 0 once expired, so it is never negative for an expired
                // license.
                info[_LIC_DAYSLEFT_] = (lic.Expired) ? 0 : lic.RemainingDays;

                if (lic.Expired)
                {
                    cmdlet.WriteWarning(string.Format("License has expired since {0}!", lic.ExpiresOn.ToShortDateString()));
                }
                else if (lic.RemainingDays < 100)
                {
                    cmdlet.WriteWarning(string.Format("License will expire in {0} days.", lic.RemainingDays));
                }
            }
            else if (lic is LicDemo)
            {
                LicDemo licD = lic as LicDemo;
                // A LicDemo gets no ValidUntil or serial-number keys, only the type text, Expired
                // and DaysLeft.
                info[_LIC_LICENSE_] = string.Format("Evaluation license, {0}-User, for {1} days.", lic.UserLimit, licD.TrialDays);
                info[_LIC_EXPIRED_] = lic.Expired;
                info[_LIC_DAYSLEFT_] = (lic.Expired) ? 0 : lic.RemainingDays; ;
                if (lic.Expired)
                {
                    cmdlet.WriteWarning("Evaluation period has expired!");
                }
                else
                {
                    cmdlet.WriteWarning(string.Format("Evaluation period: {0} days left.", lic.RemainingDays));
                }
            }

            string licProduct = GetLicProductString(lic);
            info[_LIC_PRODUCT_] = licProduct;
            // ProductSerNo is added only for an OEM license with a non-empty SerNoOEM.
            if(lic.IsOEM() && !string.IsNullOrEmpty(lic.SerNoOEM))
                info[_LIC_PRODUCTSERNO_] = lic.SerNoOEM;

            info[_LIC_OWNER_] = lic.RT_LicOwner;
            info[_LIC_OFFLINEID_] = lic.HWID;

            if (lic is LicFull)
            {
                DateTime md = licF.MntUntil;

                // Without maintenance, none of the three maintenance keys are added.
                if (licF.MntUntil <= mdFrom)
                {
                    cmdlet.WriteWarning("No product maintenance!");
                }
                else
                {
                    // MaintenanceExpired starts as false and is switched to true below when
                    // MntUntil is before today. MntUntil equal to today stays not expired.
                    info[_LIC_MNTEXPIRED_] = false;
                    info[_LIC_MNTUNTIL_] = licF.MntUntil;
                    info[_LIC_MNTSERNO_] = licF.SerNoMNT;

                    if (licF.MntUntil < DateTime.Today)
                    {
                        info[_LIC_MNTEXPIRED_] = true;
                        cmdlet.WriteWarning("Product maintenance expired since "+licF.MntUntil.AddDays(1).ToShortDateString()+"!");
                    }
                    else
                    {
                        // Truncated whole days until maintenance ends. The warning fires below
                        // 100.
                        int days = (int)(licF.MntUntil - DateTime.Today).TotalDays;
                        if(days < 100)
                        {
                            cmdlet.WriteWarning("Product maintenance will expire in "+days+" days!");
                        }
                    }
                }
            }

            // User and self-service keys exist only while the license is not expired.
            if (!lic.Expired)
            {
                int count = lic.UserLimit - lic.UsersRemaining;
                info[_LIC_USERS_] = lic.UserLimit;
                info[_LIC_USERSASSIGNED_] = count;
                info[_LIC_USERSMSG_] = string.Format("{0}-User license, {1} licensed users assigned.", lic.UserLimit, count);

                if (lic.UsersRemaining <= 0)
                {
                    cmdlet.WriteWarning("All user licenses assigned, no more user licenses available!");
                }
                else if (lic.UsersRemaining < 3)
                {
                    cmdlet.WriteWarning(string.Format("Licensed users: Only {0} user licenses left to assign to new users!", lic.UsersRemaining));
                }
                // Unlike the text output, the self-service keys are added even when EndUserLimit
                // is 0.
                info[_LIC_ENDUSERS_] = lic.EndUserLimit;
                info[_LIC_ENDUSERSERNO_] = lic.SerNoEndUser;
                // SelfServiceSerNo always takes lic.SerNoEndUser, but the message shows the -EVAL-
                // marker for any license that is not a LicFull.
                info[_LIC_ENDUSERMSG_] = string.Format("Self-Service Users: {0} ({1}).", lic.EndUserLimit, (lic is LicFull)?lic.SerNoEndUser:_EVAL_);

                if (lic.ActionLimit > 0)
                    info[_LIC_ACTIONS_] = lic.ActionLimit;
            }

            if (!string.IsNullOrEmpty(lic.Features))
            {
                LicFeatures lf1 = Com.JalteRix.VSR.Base.Services.LicFeatures.Create(lic.Features);
                if (lf1.HasFeature(LicenseFeature.WebService))
                {
                    info[_LIC_FEATWEB_] = lic.WebsLimit;
                    // Same "+N" suffix as the text output. It is empty when WebsMicroLimit is 0 or
                    // less.
                    string mc=lic.WebsMicroLimit > 0 ? string.Format("+{0}",lic.WebsMicroLimit) : "";
                    if (lic is LicFull)
                    {
                        info[_LIC_FEATWEBSERNO_] = licF.SerNoWebS;
                        info[_LIC_FEATWEBMSG_] = string.Format("WebSvc Connector: active, {0}{1} inbound connections ({2}).", lic.WebsLimit, mc, licF.SerNoWebS);
                    }
                    else
                        info[_LIC_FEATWEBMSG_] = string.Format("WebSvc Connector: active, {0}{1} inbound connections ({2}).", lic.WebsLimit, mc, _EVAL_);
                }

                if (lf1.HasFeature(LicenseFeature.MSSQLConnect))
                {
                    // The SQL and PasswordSvr features carry no count, so their keys hold 1 as a
                    // presence flag.
                    info[_LIC_FEATSQL_] = 1;
                    if (lic is LicFull)
                    {
                        info[_LIC_FEATSQLSERNO_] = licF.SerNoSQL;
                        info[_LIC_FEATSQLMSG_] = string.Format("SQL-DB Connector: active ({0}).", licF.SerNoSQL);
                    }
                    else
                        info[_LIC_FEATSQLMSG_] = string.Format("SQL-DB Connector: active ({0}).", _EVAL_);
                }
                if (lf1.HasFeature(LicenseFeature.EMailIn))
                {
                    // Stores the inbound mail connection limit as the feature value, just as the
                    // web service key stores WebsLimit.
                    info[_LIC_FEATMAIL_] = lic.EmailInLimit;
                    if (lic is LicFull)
                    {
                        info[_LIC_FEATMAILSERNO_] = licF.SerNoMail;
                        info[_LIC_FEATMAILMSG_] = string.Format("EMail-In Connector: active, {0} inbound connections ({1}).", lic.EmailInLimit, licF.SerNoMail);
                    }
                    else
                        info[_LIC_FEATMAILMSG_] = string.Format("EMail-In Connector: active, {0} inbound connections ({1}).", lic.EmailInLimit, _EVAL_);
                }
                if (lf1.HasFeature(LicenseFeature.PWSConnect))
                {
                    info[_LIC_FEATPWS_] = 1;
                    if (lic is LicFull)
                    {
                        info[_LIC_FEATPWSSERNO_] = licF.SerNoPWS;
                        info[_LIC_FEATPWSMSG_] = string.Format("PasswordSvr Connector: active ({0}).", licF.SerNoPWS);
                    }
                    else
                        info[_LIC_FEATPWSMSG_] = string.Format("PasswordSvr Connector: active ({0}).", _EVAL_);
                }
            }
            // The dictionary is returned as object. The caller decides how it is written to the
            // pipeline.
            return info;
        }
        #endregion
    }
}
