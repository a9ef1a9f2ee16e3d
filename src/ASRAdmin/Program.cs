/*
 * Command-line administration tool: Main picks a handler from the first argument, and the
 * handler's return value becomes the process exit code. Each handler works in the same order. It
 * defines its CommandLine options, prints its usage and returns -1 when only the command word was
 * given, loads the arguments, calls _InitLogging, and then does its work and reports through
 * RuntimeFeedback. The configuration commands load an entity model from an EntityXML file, or from
 * the installed location read from the registry, change it and write it back through the shared
 * _Load/_Store helpers. EXPORT and IMPORT move actions, queries, scripts and parameters between
 * such contexts through ImportHelper. LIC and CHK sign and verify an INI file with a DSA key file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.License;
using PM = Com.JalteRix.VSR.Base.PerfMonAndEvents.PMInstaller;
using DSA = Com.JalteRix.Util.Windows.Crypto.CryptoDSA;

namespace ASRAdmin
{
    /// <summary>
    /// Holds only static members and keeps no fields, so commands share no state of their own. The
    /// logging factory and the RuntimeFeedback callbacks are process-wide, and _InitLogging sets
    /// them once per run.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Exactly one command runs per process, and its handler's return value is the exit code,
        /// so the return values listed in each handler are the tool's exit-code contract. Example:
        /// "ASRAdmin.exe chk" with no further arguments makes ExecLicCheck return -1, and the
        /// process exits with -1.
        /// </summary>
        static void Main(string[] args)
        {
            // Declared as long, but every handler returns int, so the cast before Environment.Exit
            // cannot change the value.
            long iret = 0;
            // Without this check args[0] below would throw, so usage is printed and the process
            // ends here with -1.
            if (args.Length == 0)
            {
                PrintUsage();
                Environment.Exit(-1);
            }

            // Lower-casing only the command word lets "EXPORT", "Export" and "export" all match.
            // The option names stay as typed and are passed unchanged, with the command word still
            // at args[0], to each handler's CommandLine.
            switch (args[0].ToLowerInvariant())
            {
                case "activate":
                    iret = ExecActivate(args);
                    break;

                case "admins":
                    iret = ExecADMINS(args);
                    break;

                case "import":
                    iret = ExecIMPORT(args);
                    break;

                case "export":
                    iret = ExecEXPORT(args);
                    break;

                case "pm":
                    iret = ExecPM(args);
                    break;

                case "eventlog":
                    iret = ExecEVENTLOG(args);
                    break;

                case "lic":
                    iret = ExecLicFixed(args);
                    break;

                case "chk":
                    iret = ExecLicCheck(args);
                    break;

                case "shrink":
                    iret = ExecSHRINK(args);
                    break;

                case "wmiping":
                    iret = ExecWmiPing(args);
                    break;

                // An unknown command prints the general usage and exits with -1, the same code
                // handlers use for missing parameters.
                default:
                    PrintUsage();
                    Environment.Exit(-1);
                    break;
            }
            // Reached only after a known command ran; the handler result is handed to the
            // operating system as the exit code.
            Environment.Exit((int)iret);
        }

        /// <summary>
        /// Prints the version and process-bitness header that starts both the general usage text
        /// and every command's own usage text; callers append their lines after it.
        /// </summary>
        private static void PrintUsageInitializer()
        {
            var version = WinHelper.GetVersion();
            Console.WriteLine("ASRAdmin v{0} ({1})", version, WinHelper.GetProcessBitness());
            Console.WriteLine("USAGE: ASRAdmin.exe command [options]");
        }

        /// <summary>
        /// General usage: header plus the list of command words that Main's switch accepts.
        /// </summary>
        private static void PrintUsage()
        {
            PrintUsageInitializer();
            Console.WriteLine("       Commands: ACTIVATE, ADMINS, EXPORT, IMPORT, PM, EVENTLOG, LIC, CHK, SHRINK, WMIPING");
        }

        /// <summary>
        /// Sets the process-wide logging target. With logfile true it uses a log4net factory
        /// writing asrAdmin.log, and utility-library feedback goes both to that log and to the
        /// console. Otherwise it uses a default factory and console-only feedback. It always ends
        /// by setting the level to WARN, so a caller that wants INFO or DEBUG must set the level
        /// after this call, as most handlers do.
        /// </summary>
        private static void _InitLogging(bool logfile)
        {
            if (logfile)
            {
                // The log path is built from Environment.CurrentDirectory, so asrAdmin.log is
                // created in the folder the tool is started from, not next to the executable.
                Log.InitializeLogging(
                    new Com.JalteRix.Util.Log4net.LoggerFactory(Path.Combine(new DirectoryInfo(Environment.CurrentDirectory).FullName, "asrAdmin.log")));

                // setup logging in Utility libs (like file copy) to go here too
                RuntimeFeedback.SetEventCallbacks(LogCallbacks.CreateLogCallbacks(Log.ASR, WinHelper.GetConsoleOutFeedback()));
            }
            else
            {
                // Without -log no file path is given to the factory; output then depends on that
                // factory's default setup.
                Log.InitializeLogging(new Com.JalteRix.Util.Log4net.LoggerFactory());

                // setup logging in Utility libs (like file copy) to go here too
                RuntimeFeedback.SetEventCallbacks(WinHelper.GetConsoleOutFeedback());
            }
            // WARN is the baseline that PM, EVENTLOG and WMIPING keep, because they do not raise
            // the level afterwards.
            Log.SetLogLevel(Log.Level.WARN);
        }

        /// <summary>
        /// $ AdminUtil.exe ACTIVATE -lic <licensefile> [-proxy <host:port>]
        /// </summary>
        private static int ExecActivate(string[] args)
        {
            // Exit codes for ACTIVATE: -1 missing or absent license file, 1 no license object
            // returned, 2 invalid license, 3 expired license, 0 valid license.
            var p = new CommandLine();
            p.DefineStringParameter("-lic", "LicProtector license file", "");
            p.DefineStringParameter("-proxy", "Optional: Internet proxy (proxyhost:port)", "");
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);

            // args[0] is the command word, so a length of 1 means no options were given at all,
            // and only the usage text is printed.
            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe ACTIVATE -lic <licensefile> [-proxy <proxyhost:port>] [-log]");
                Console.WriteLine("          Activate initial TRIAL license.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }
            // Options are read only after the usage check, so parsing never runs on an argument
            // list holding just the command word.
            p.Load(args);
            string licfile = p.GetStringParameter("-lic");
            string proxy = p.GetStringParameter("-proxy");
            // Logging starts after parsing so that -log can choose the sink; the INFO level set
            // next overrides the WARN baseline from _InitLogging.
            _InitLogging(p.GetBoolParameter("-log"));
            Log.SetLogLevel(Log.Level.INFO);

            // -lic defaults to an empty string, so leaving it out is caught here the same way as a
            // path that does not exist.
            if (string.IsNullOrEmpty(licfile) || !File.Exists(licfile))
            {
                RuntimeFeedback.ErrorEvent("Failed to find license file - file does not exist: " + licfile);
                return -1;    // -1 is exit code for "parameters missing"
            }

            // An omitted or empty -proxy is turned into null, so LicenseOperations.InternetProxy
            // receives null rather than an empty string.
            if (string.IsNullOrEmpty(proxy))
            {
                proxy = null;
            }
            else
            {
                RuntimeFeedback.InfoEvent("Using Internet proxy: " + proxy);
            }

            // The entity model is registered before the license settings are assigned and read;
            // its return value is discarded here, unlike in the configuration commands.
            Generated.Register(true);
            // LicenseOperations is configured through static properties, so the file and proxy
            // must be assigned before ReadLicense is called.
            LicenseOperations.LicenseFile = licfile;
            LicenseOperations.InternetProxy = proxy;
            string licMessage = string.Empty;
            // ReadLicense is called with null as its first argument. Its text output in licMessage
            // is not printed, because the variable is overwritten below for the success message.
            var lic = LicenseOperations.ReadLicense(null, out licMessage);
            if (lic == null)
            {
                RuntimeFeedback.ErrorEvent("Error activating license: NULL license");
                return 1;    // 1 is internal error
            }
            // An invalid license reports the license's Comment text as the reason and exits with
            // 2.
            if (lic.LicenseType == LicenseTypes.Invalid)
            {
                RuntimeFeedback.ErrorEvent("Error activating license: " + lic.Comment);
                return 2;    // error in license file
            }
            // Expiry is checked only after the type is known to be valid, so an invalid and
            // expired license exits with 2, not 3.
            if (lic.Expired)
            {
                RuntimeFeedback.ErrorEvent("License is expired ({0}).", lic.LicenseType);
                return 3;    // license expired
            }
            // Example: with 14 days remaining the message reads "License is <type>, until <expiry>
            // (14 days left)".
            licMessage = string.Format("License is {0}, until {1} ({2} days left)", lic.LicenseType, lic.ExpiresOn, lic.RemainingDays);
            RuntimeFeedback.SuccessEvent(licMessage);

            return 0;
        }

        /// <summary>
        /// $ AdminUtil.exe LIC [-log] -INI <licfixed-file> -KEY <private-key/public-key-file>
        /// </summary>
        private static int ExecLicFixed(string[] args)
        {
            // Exit codes for LIC: -2 INI missing, -3 key missing, -4 empty signature, -5 exception
            // while signing, -6 the written signature does not verify, -7 exception while
            // verifying, 0 success. The defaults licfixed.ini and priv.key resolve against the
            // current directory.
            var p = new CommandLine();
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            p.DefineStringParameter("-INI", "ScriptRunner LicFixed INI file", "licfixed.ini");
            p.DefineStringParameter("-KEY", "ScriptRunner License Key file", "priv.key");

            // Even though both options have defaults, giving only the command word prints usage
            // instead of using them.
            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe LIC [-log] -INI <licfixed-file> -KEY <private-key-file>");
                Console.WriteLine("          Sign ScriptRunner LicFixed INI file.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }
            p.Load(args);
            var log = p.GetBoolParameter("-log");
            string licINI = p.GetStringParameter("-INI");
            string keyPath = p.GetStringParameter("-KEY");
            _InitLogging(log);
            Log.SetLogLevel(Log.Level.INFO);

            // The INI is checked before the key file, so when both are missing the exit code is
            // -2.
            if (string.IsNullOrEmpty(licINI) || !File.Exists(licINI))
            {
                RuntimeFeedback.ErrorEvent("Failed to find license INI - file does not exist.");
                return -2;
            }
            if (string.IsNullOrEmpty(keyPath) || !File.Exists(keyPath))
            {
                RuntimeFeedback.ErrorEvent("Failed to find key file - file does not exist.");
                return -3;
            }

            try
            {
                // The file is parsed into an INIFile so that its contents can be serialised in a
                // fixed form for signing.
                var ini = WinHelper.CreateINIFromFile(licINI, '#');

                // The same SerializeContents call, with "Signature" passed as the section
                // argument, is used here and in both verification paths, so the signed data and
                // the verified data are produced in the same way.
                string data = ini.SerializeContents(true, true, "Signature");
                // The whole key file is read as text and handed to the DSA helper unchanged.
                string key = System.IO.File.ReadAllText(keyPath);

                // A null or empty result counts as a signing failure and returns -4. An exception
                // from the helper is caught below and returns -5 instead.
                string sig = DSA.CreateSignature(data, key);

                if (!string.IsNullOrEmpty(sig))
                {
                    // WriteToFile edits the raw text lines of the file rather than saving the
                    // parsed INI, so the other lines of the file are written back unchanged.
                    WriteToFile(licINI, ini, sig);
                }
                else
                {
                    RuntimeFeedback.ErrorEvent("Failed to sign data.");
                    return -4;
                }
            }
            catch (Exception ex)
            {
                // The exception goes to the log with its stack, and the console gets the chain of
                // inner exception messages.
                Log.ASR.ErrorFormat(ex, "Error signing licFixed INI");
                RuntimeFeedback.ErrorEvent(ILog.GetInnerExceptionsString(ex, "Error signing licFixed INI", ""));
                return -5;
            }

            // Test signature
            try
            {
                // Verification parses the file from disk again instead of reusing the INI above,
                // so it checks exactly what WriteToFile wrote.
                INIFile ini = WinHelper.CreateINIFromFile(licINI, '#');

                string data = ini.SerializeContents(true, true, "Signature");
                string key = System.IO.File.ReadAllText(keyPath);

                // A missing Sig1 entry yields an empty string, which is passed to CheckSignature
                // as it is.
                string sigExisting = ini.GetString("Signature", "Sig1", "");
                // A signature that does not verify returns -6, which is different from -7 for an
                // exception during the check.
                if (!DSA.CheckSignature(data, sigExisting, key))
                {
                    RuntimeFeedback.ErrorEvent("Signature is not valid.");
                    return -6;
                }
            }
            catch (Exception ex)
            {
                Log.ASR.ErrorFormat(ex, "Error verifying licFixed signature");
                RuntimeFeedback.ErrorEvent(ILog.GetInnerExceptionsString(ex, "Error verifying licFixed signature", ""));
                return -7;
            }

            // Success is reported only after the signature written to disk has verified.
            RuntimeFeedback.SuccessEvent("Done.");
            return 0;
        }

        /// <summary>
        /// Overwrite our SIG entry, or append it (adding the '[Signature]' header if missing)
        /// </summary>
        /// <param name="pathINI"></param>
        /// <param name="ini"></param>
        /// <param name="signature"></param>
        private static void WriteToFile(string pathINI, INIFile ini, string signature)
        {
            // An empty Sig1 value means there is no signature to replace, so a new line is
            // appended. Otherwise existing lines are rewritten in place.
            string exsiting = ini.GetString("Signature", "Sig1", "");
            // Whether the section exists is checked separately from Sig1, so a [Signature] header
            // that exists without a Sig1 entry is not added a second time.
            bool bExisting = ini.GetSections().Any(a => a.Equals("Signature", StringComparison.OrdinalIgnoreCase));
            // The file's raw lines are used rather than the parsed INI, so the new signature is
            // placed by plain text editing.
            var lines = File.ReadAllLines(pathINI).ToList();

            // keep a backup of the original
            File.WriteAllLines(pathINI + ".bak", lines);

            // ok, write out now
            if (string.IsNullOrEmpty(exsiting))
            {
                if (!bExisting)
                {
                    // In both append cases Sig1 becomes the last line of the file, directly after
                    // the header when the header was just added.
                    lines.Add("[Signature]");
                }
                lines.Add("Sig1=" + signature);
            }
            else
            {
                // Every line is checked, so more than one matching line is rewritten.
                for (int i = 0; i < lines.Count(); i++)
                {
                    // Matching is a case-insensitive prefix test on the trimmed line and does not
                    // look at sections. Example: the line "  sig1 = abc" becomes "Sig1=<new
                    // signature>".
                    if (lines[i].Trim().StartsWith("Sig1", StringComparison.OrdinalIgnoreCase))
                    {
                        lines[i] = "Sig1=" + signature;
                    }
                }
            }
            // The edited list replaces the whole original file; the .bak written above keeps the
            // previous content.
            File.WriteAllLines(pathINI, lines);
        }

        /// <summary>
        /// $ AdminUtil.exe CHK [-log] -INI <licfixed-file> -KEY <key-file>
        /// </summary>
        private static int ExecLicCheck(string[] args)
        {
            // Exit codes for CHK: -2 INI missing, -3 key missing, -4 signature does not verify, -5
            // exception while verifying, 0 valid. The options and defaults are the same as for
            // LIC, but nothing is written.
            var p = new CommandLine();
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            p.DefineStringParameter("-INI", "ScriptRunner LicFixed INI file", "licfixed.ini");
            p.DefineStringParameter("-KEY", "ScriptRunner License Key file", "priv.key");

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe LIC [-log] -INI <licfixed-file> -KEY <private-key-file>");
                Console.WriteLine("          Check ScriptRunner LicFixed INI signature.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }
            p.Load(args);
            var log = p.GetBoolParameter("-log");
            string licINI = p.GetStringParameter("-INI");
            string keyPath = p.GetStringParameter("-KEY");
            _InitLogging(log);
            Log.SetLogLevel(Log.Level.INFO);

            // The same file checks and exit codes -2 and -3 as LIC, so scripts can handle both
            // commands alike.
            if (string.IsNullOrEmpty(licINI) || !File.Exists(licINI))
            {
                RuntimeFeedback.ErrorEvent("Failed to find license INI - file does not exist.");
                return -2;
            }
            if (string.IsNullOrEmpty(keyPath) || !File.Exists(keyPath))
            {
                RuntimeFeedback.ErrorEvent("Failed to find key file - file does not exist.");
                return -3;
            }

            try
            {
                // The signed data is rebuilt here exactly as LIC builds it, which is what lets a
                // Sig1 created there verify.
                INIFile ini = WinHelper.CreateINIFromFile(licINI, '#');

                string data = ini.SerializeContents(true, true, "Signature");
                string key = System.IO.File.ReadAllText(keyPath);

                string sigExisting = ini.GetString("Signature", "Sig1", "");
                // Verification uses the file named by -KEY, the same parameter LIC uses for
                // signing.
                if (!DSA.CheckSignature(data, sigExisting, key))
                {
                    RuntimeFeedback.ErrorEvent("Signature is not valid!");
                    return -4;
                }
            }
            catch (Exception ex)
            {
                Log.ASR.ErrorFormat(ex, "Error verifying licFixed signature");
                RuntimeFeedback.ErrorEvent(ILog.GetInnerExceptionsString(ex, "Error verifying licFixed signature", ""));
                return -5;
            }

            RuntimeFeedback.SuccessEvent("Signature is valid.");
            return 0;
        }

        /// <summary>
        /// $ AdminUtil.exe ADMINS -XML <EntityXMLFile> -SID <admins-SID> [-Group <group name>] [-Scope enum<ClaimScope>]
        /// </summary>
        private static int ExecADMINS(string[] args)
        {
            // Exit codes for ADMINS: -2 EntityXML missing, -3 admin role assignment missing, 0
            // otherwise, including runs that change nothing.
            var p = new CommandLine();
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            p.DefineStringParameter("-XML", "ScriptRunner EntityXML file", "scrEntities.xml");
            p.DefineStringParameter("-SID", "ScriptRunner Admins SID", "");
            p.DefineStringParameter("-Group", "optional: ScriptRunner Admins group name", "");

            // Only these three ClaimScope names are offered as choices for -Scope, with Computer
            // as the default.
            var scopeNames = new[] { ClaimScope.Computer.ToString(), ClaimScope.Local.ToString(), ClaimScope.Directory.ToString() };
            p.DefineEnumParameter("-Scope", "optional: ScriptRunner Admins claim scope", scopeNames, ClaimScope.Computer.ToString());

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe ADMINS [-log] -XML <entityXMLFile> -SID <admins-SID> [-Group <group name> -Scope <group scope>]");
                Console.WriteLine("          Set ScriptRunner Admins SID/Group name/Scope to the given EntityXML file.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }
            p.Load(args);
            var log = p.GetBoolParameter("-log");
            string entityxmlpath = p.GetStringParameter("-XML");
            string sid = p.GetStringParameter("-SID");
            string grp = p.GetStringParameter("-Group");
            string scp = p.GetEnumParameter("-Scope");
            _InitLogging(log);
            Log.SetLogLevel(Log.Level.INFO);

            // The registered model is needed to turn the EntityXML file into an EntityContext.
            var model = Generated.Register(true);
            var provider = new EntityXMLFileStreamProvider();
            // _LoadConfig returns null when the path is empty or the file does not exist, which
            // leads to exit code -2 here.
            var ctx = _LoadConfig(entityxmlpath, provider, model);
            if (ctx == null)
            {
                RuntimeFeedback.ErrorEvent("Failed to load config - unable to proceed.");
                return -2;
            }

            // Grant to Admins
            ConfigHelper.GrantDefaultRoles(ctx);

            // Set Members SID
            var mRole = ctx.GetEntity<RoleAssignment>(WellKnownIDs.ID_ROLEASSIGN_ADMIN);
            // A null here means the admin role assignment with the well-known ID is still not in
            // the context after the default roles were granted.
            if (mRole == null)
            {
                RuntimeFeedback.ErrorEvent("Admin RoleAssignment entity missing.");
                return -3;
            }
            // The current value is shown before any change, so a run without -SID acts as a
            // read-only query.
            RuntimeFeedback.InfoEvent("Previous SID entry: {0}", mRole.ClaimValue);
            // Without a non-blank -SID nothing is changed and nothing is saved. Any default roles
            // granted above are then only in memory and are discarded.
            if (!string.IsNullOrWhiteSpace(sid))
            {
                // The SID is trimmed, and ClaimType and Scope are reset each time a SID is set.
                // Scope is Computer unless -Scope parses below.
                mRole.ClaimValue = sid.Trim();
                mRole.ClaimType = AppStrings.RBAC.CLAIMTYPE_WINGROUP;
                mRole.Scope = ClaimScope.Computer;

                ClaimScope scope;
                // Parsing ignores case; if it fails, the Computer value set just above stays.
                if (Enum.TryParse(scp, true, out scope)) { mRole.Scope = scope; }
                // The group name is replaced only when -Group is given; otherwise the previous
                // ClaimName is kept.
                if (!string.IsNullOrWhiteSpace(grp))
                {
                    mRole.ClaimName = grp.Trim();
                }

                // Written back to the same file it was loaded from, together with any roles
                // GrantDefaultRoles added.
                EntityXMLHandler.SaveEntityXML(ctx, provider, entityxmlpath);
            }
            // When no SID was given, the "new" value printed equals the previous one.
            RuntimeFeedback.SuccessEvent("New SID entry: {0}", mRole.ClaimValue);

            return 0;
        }


        /// <summary>
        /// $ AdminUtil.exe EXPORT -ActionPack <actionpack> -Folder <base folder> [-FromTag] [-FromActionPack] [-ActionIDs <action-IDs>] [-QueryIDs <query-IDs>] [-WhatIf] [-log]
        /// </summary>
        private static int ExecEXPORT(string[] args)
        {
            // Exit codes for EXPORT: -1 no options, -2 installed configuration not loaded, -99 any
            // exception, including the ones thrown on purpose for empty or invalid selections, 0
            // success.
            var p = new CommandLine();
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            p.DefineStringParameter("-ActionPack", "ActionPack name", "ActionPack");
            p.DefineStringParameter("-Folder", "Base folder to export the ActionPack to", ".");
            p.DefineBoolParameter("-FromTag", "Export what's tagged for the ActionPack", false);
            p.DefineBoolParameter("-FromActionPack", "Export scripts from ActionPack folder", false);
            p.DefineStringParameter("-ActionIDs", "Comma separated list of Action IDs to export", "");
            p.DefineStringParameter("-QueryIDs", "Comma separated list of additional Query IDs to export", "");
            p.DefineBoolParameter("-WhatIf", "Optional: WhatIf mode", false);
            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe EXPORT -ActionPack <name> -Folder <target folder> [-FromTag] [-FromActionPack] [-ActionIDs <action-IDs>] [-QueryIDs <query-IDs>] [-WhatIf] [-log]");
                Console.WriteLine("          Export the specified Actions/Queries/Scripts with their dependencies as an ActionPack structure.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }

            p.Load(args);
            // _ExecEXPORT throws on purpose when a selection is empty or invalid, so this catch
            // turns those cases into -99 with the chain of inner exception messages printed.
            try
            {
                return _ExecEXPORT(p);
            }
            catch (Exception ex)
            {
                RuntimeFeedback.ErrorEvent(ILog.GetInnerExceptionsString(ex, "Error", ""));
                return -99;
            }
        }
        /// <summary>
        /// Builds the export set from up to three sources: explicit IDs, scripts matching the
        /// pack's ExtRef prefix, and tagged entities. Pass 1 adds dependencies, pass 2 copies
        /// script files, pass 3 transfers entities into a new context and pass 4 saves that context
        /// as XML. WhatIf skips folder creation, file copies and pass 4, and hands the flag to
        /// Transfer.
        /// </summary>
        private static int _ExecEXPORT(CommandLine cmdline)
        {
            // parameters
            bool log = cmdline.GetBoolParameter("-log");
            string actionpack = cmdline.GetStringParameter("-ActionPack");
            string folder = cmdline.GetStringParameter("-Folder");
            bool bTags = cmdline.GetBoolParameter("-FromTag");
            bool bActionPack = cmdline.GetBoolParameter("-FromActionPack");
            string actionids = cmdline.GetStringParameter("-ActionIDs");
            string queryids = cmdline.GetStringParameter("-QueryIDs");
            bool whatif = cmdline.GetBoolParameter("-WhatIf");
            _InitLogging(log);
            Log.SetLogLevel(Log.Level.INFO);
            Log.ASR.Info("=========================");

            // base data
            var model = Generated.Register(true);
            var provider = new EntityXMLFileStreamProvider();
            // Export always reads the installed configuration found through the registry and never
            // an explicit EntityXML file.
            var appEnv = _GetAppEnv();
            var ctx = _LoadInstalledConfig(appEnv, provider, model);
            if (ctx == null)
            {
                RuntimeFeedback.ErrorEvent("Failed to load config - unable to proceed.");
                return -2;
            }

            // These lists start empty and each source below appends to them, so the sources add up
            // rather than replace each other.
            List<ActionContextItem> actions = new List<ActionContextItem>();
            List<ISelection> queries = new List<ISelection>();
            List<ScriptProxy> scripts = new List<ScriptProxy>();

            // do we have an ActionPack extref?
            string actionpackExtref = (bActionPack)
                ? string.Format("actionpack.{0}", actionpack.ToLowerInvariant())
                : "";

            // Parse explicit action IDs
            if (!string.IsNullOrEmpty(actionids))
            {
                // An empty result or any null entry aborts the whole export with an exception, so
                // one unknown ID stops everything.
                actions = IDList
                    .ToEntities<ActionContextItem>(actionids, ctx, false, true)
                    .ToList();
                if (actions.Count == 0 || actions.Contains(null))
                {
                    throw new Exception("Invalid action list '" + actionids + "'.");
                }
                RuntimeFeedback.InfoEvent("Actions: {0} instances given.", actions.Count());
            }
            // Parse explicit query IDs
            if (!string.IsNullOrEmpty(queryids))
            {
                // Queries given by ID go through the same check as actions; the exception text
                // shows the raw -QueryIDs string.
                queries = IDList
                    .ToEntities<ISelection>(queryids, ctx, false, true)
                    .ToList();
                if (queries.Count == 0 || queries.Contains(null))
                {
                    throw new Exception("Invalid query list '" + queryids + "'.");
                }
                RuntimeFeedback.InfoEvent("Queries: {0} instances given.", queries.Count());
            }

            // Do we have an ActionPack name?
            if (!string.IsNullOrEmpty(actionpackExtref))
            {
                // Script files are looked up by combining DisplayName with the script manager
                // folder, so a relative path in the name resolves into a subfolder there.
                var folderscripts = appEnv.GetScriptMgrFolder();
                RuntimeFeedback.InfoEvent("Scripts: Checking for ExtRef={0}...", actionpackExtref);
                // Example: "-ActionPack MyPack -FromActionPack" searches for scripts whose ExtRef
                // matches the prefix "actionpack.mypack"; if none match, the export throws.
                var matching = ImportHelper.GetMatchingScripts(ctx, actionpackExtref);
                if (matching.Count == 0)
                {
                    throw new Exception("No scripts found matching ExtRef prefix '" + actionpackExtref + "'.");
                }
                foreach (var script in matching)
                {
                    string scriptname = script.DisplayName;
                    string scriptfile = Path.Combine(folderscripts, scriptname);
                    // A script whose file is missing is skipped entirely, so its actions and
                    // scripted queries are not collected either.
                    if (!File.Exists(scriptfile))
                    {
                        RuntimeFeedback.ErrorEvent("WARNING: Script file to export does not exist - will ignore: " + scriptfile);
                        continue;
                    }
                    // Only scripts whose file exists are added, and then their actions and
                    // scripted queries join the lists.
                    scripts.Add(script);
                    var scripted_actions = script.MyActionItems;
                    if (scripted_actions.Count() > 0)
                    {
                        actions.AddRange(scripted_actions);
                        RuntimeFeedback.InfoEvent("Script {0}: {1} actions.", script.ExtRef, scripted_actions.Count());
                    }

                    var scripted_queries = script.MyQueryScripteds;
                    if (scripted_queries.Count() > 0)
                    {
                        queries.AddRange(scripted_queries);
                        RuntimeFeedback.InfoEvent("Script {0}: {1} scripted queries.", script.ExtRef, scripted_queries.Count());
                    }
                }
            }

            // do we have Tags?
            if (bTags)
            {
                // AddTaggedEntities appends to the three lists and returns a count. A count of
                // zero aborts, even when IDs or ExtRef matches already filled the lists.
                int tagged = ImportHelper.AddTaggedEntities(ctx, actionpack, actions, queries, scripts);
                if (tagged == 0)
                {
                    throw new Exception("No entities found with tag '" + actionpack + "'.");
                }
                RuntimeFeedback.InfoEvent("Tag '{0}': {1} entities to export.", actionpack, tagged);
            }

            RuntimeFeedback.InfoEvent("ActionPack '{0}': {1} Actions, {2} Queries, {3} Scripts to analyze.", actionpack, actions.Count(), queries.Count(), scripts.Count());
            // The pack folder is <Folder>\<ActionPack>; example: "-Folder C:\out -ActionPack Web"
            // gives C:\out\Web.
            string folderPack = Path.Combine(folder, actionpack);
            if (Directory.Exists(folderPack))
            {
                // An existing folder is reported through the error channel, but the export goes on
                // and writes into it.
                RuntimeFeedback.ErrorEvent("ActionPack folder does already exist - merging: {0}", folderPack);
            }
            else
            {
                RuntimeFeedback.InfoEvent("Creating ActionPack folder {0}...", folderPack);
                // In WhatIf mode the folder is only announced and not created.
                if (!whatif)
                {
                    Directory.CreateDirectory(folderPack);
                }
            }

            // A new context built from the source context; pass 3 fills it and pass 4 saves it.
            // The installed configuration is never written by EXPORT.
            var dstCtx = new EntityContext(ctx);

            // Analyze dependent entities
            var exp_queries = new List<ISelection>(queries);
            // The dependency analysis works on copies of the query and script lists, and the
            // counts printed after pass 1 come from these copies.
            var exp_scripts = new List<ScriptProxy>(scripts);
            var exp_params = new List<ParamProxy>();

            // Analyze dependencies
            RuntimeFeedback.InfoEvent("Pass 1: Analyse dependent instances...");
            // Dependencies are resolved before any file is copied, so pass 2 also copies scripts
            // that were reached only through actions.
            ImportHelper.AnalyzeDependencies(actions, exp_queries, exp_scripts, exp_params);
            RuntimeFeedback.InfoEvent("        ...ActionPack '{0}': {1} Actions, {2} Queries, {3} Scripts (with {4} ScriptParameters).", actionpack, actions.Count(), exp_queries.Count(), exp_scripts.Count(), exp_params.Count());

            RuntimeFeedback.InfoEvent("Pass 2: Exporting {0} script files... {1}", exp_scripts.Count(), (whatif) ? "(WhatIf)" : "");
            // The count Pass2 returns is not used; warnings for missing or overwritten files
            // appear in its own output.
            Pass2(appEnv, ctx, exp_scripts, folderPack, whatif);

            RuntimeFeedback.InfoEvent("Pass 3: Exporting: {0} Actions, {1} Queries, {2} Proxies...", actions.Count(), exp_queries.Count(), exp_scripts.Count() + exp_params.Count());
            // Transfer returns a count that is printed as the number of ParamValueItems added on
            // top of the listed entities.
            int added = ImportHelper.Transfer(dstCtx, actions.ToArray(), exp_queries.ToArray(), exp_scripts.ToArray(), exp_params.ToArray(), actionpack, whatif);
            RuntimeFeedback.InfoEvent("        ...plus {0} ParamValueItems.", added);

            // In WhatIf mode no pack XML is written, so the exported folder holds neither scripts
            // nor metadata.
            if (!whatif)
            {
                Pass4(provider, folderPack, actionpack, dstCtx);
            }

            RuntimeFeedback.SuccessEvent("ActionPack '{0}' exported.", actionpack);
            return 0;
        }

        /// <summary>
        /// Writes the transferred context to &lt;basefolder&gt;\ActionPack\&lt;name&gt;.asr.xml.
        /// Example: pack Web under C:\out\Web gives C:\out\Web\ActionPack\Web.asr.xml, the second
        /// place IMPORT looks when given a folder.
        /// </summary>
        private static void Pass4(IEntityXMLStreamProvider provider, string basefolder, string actionpack, EntityContext dstctx)
        {
            var dstfolder = Path.Combine(basefolder, "ActionPack");
            if (!Directory.Exists(dstfolder))
            {
                RuntimeFeedback.InfoEvent("  Creating {0}...", dstfolder);
                Directory.CreateDirectory(dstfolder);
            }
            // dstfolder is reused here to hold the full file path, not a folder.
            dstfolder = Path.Combine(dstfolder, actionpack + ".asr.xml");
            int written = EntityXMLHandler.SaveEntityXML(dstctx, provider, dstfolder);
            RuntimeFeedback.InfoEvent("Pass 4: Writing Action Pack Info {0}... {1} entities.", dstfolder, written);
        }

        // Write scripts to export folder
        private static int Pass2(AppEnv appEnv, EntityContext ctx, List<ScriptProxy> srcScripts, string folder, bool whatif = false)
        {
            // Copies each script file from the script manager folder to the same relative name
            // under folder, overwriting existing files. It returns how many scripts were
            // processed, WhatIf runs included.
            var folderscriptmgr = appEnv.GetScriptMgrFolder();
            int iSuccess = 0;
            foreach (var script in srcScripts)
            {
                string scriptname = script.DisplayName;
                string scriptfile = Path.Combine(folderscriptmgr, scriptname);
                string dstfile = Path.Combine(folder, scriptname);
                // Taken from the combined path, so a DisplayName with subfolders creates the same
                // subfolders inside the pack.
                string dstfolder = Path.GetDirectoryName(dstfile);
                // A missing source file is only warned about and does not count towards the
                // result.
                if (!File.Exists(scriptfile))
                {
                    RuntimeFeedback.ErrorEvent("WARNING: Script file to export does not exist - will ignore: " + scriptfile);
                    continue;
                }

                if (!Directory.Exists(dstfolder))
                {
                    RuntimeFeedback.InfoEvent("  Creating {0}...", dstfolder);
                    if (!whatif)
                    {
                        Directory.CreateDirectory(dstfolder);
                    }
                }

                // An existing target is warned about through the error channel, and only new files
                // get the "->" success line.
                if (File.Exists(dstfile))
                {
                    RuntimeFeedback.ErrorEvent("WARNING: Exported script file does already exist - will overwrite: " + scriptname);
                }
                else
                {
                    RuntimeFeedback.SuccessEvent("  -> " + scriptname);
                }
                if (!whatif)
                {
                    // The copy overwrites, so a merge into an existing pack replaces script files
                    // of the same name.
                    File.Copy(scriptfile, dstfile, true);
                }
                // Counted in WhatIf mode too, so the result is what would be copied, not what was
                // copied.
                iSuccess++;
            }
            return iSuccess;
        }


        /// <summary>
        /// $ AdminUtil.exe IMPORT -ActionPack <actionpack> [-EntityXML <entityxmlpath>] [-WhatIf]
        /// Import actionpack XML to explicit EntityXML - don't use! Unless you know what you do!!
        /// OR import to installed environment by using the SR config service's EntityXML file!
        /// </summary>
        private static int ExecIMPORT(string[] args)
        {
            // Command line defaults
            var p = new CommandLine();
            // Exit codes for IMPORT: -1 no options, -2 pack XML or destination not loaded, -99 any
            // exception, 0 success.
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            p.DefineStringParameter("-EntityXML", "EntityXML file to import to", "");
            p.DefineStringParameter("-ActionPack", "ActionPack to import (folder or XML)", "");
            p.DefineBoolParameter("-WhatIf", "Optional: WhatIf mode", false);

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe IMPORT -ActionPack <xml file> [-EntityXML <xmlfilepath>] [-WhatIf] [-log]");
                Console.WriteLine("          Import the specified ActionPack XML into an explicit EntityXML file, or ");
                Console.WriteLine("          into the installed configuration (ScriptRunner service MUST be stopped!!!)");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }


            p.Load(args);
            // Same wrapping as EXPORT: any exception from _ExecIMPORT becomes -99 with the chain
            // of inner exception messages printed.
            try
            {
                return _ExecIMPORT(p);
            }
            catch (Exception ex)
            {
                RuntimeFeedback.ErrorEvent(ILog.GetInnerExceptionsString(ex, "Error", ""));
                return -99;
            }
        }
        /// <summary>
        /// Resolves the pack argument to an XML file and takes the pack name from that file's name.
        /// It loads the pack as a source context, transfers it into an explicit EntityXML file or
        /// the installed configuration, and saves the destination.
        /// </summary>
        private static int _ExecIMPORT(CommandLine cmdline)
        {
            bool log = cmdline.GetBoolParameter("-log");
            bool whatif = cmdline.GetBoolParameter("-WhatIf");
            string actionpack = cmdline.GetStringParameter("-ActionPack");
            string xmlpath = actionpack;
            string target = cmdline.GetStringParameter("-EntityXML");
            _InitLogging(log);
            Log.SetLogLevel(Log.Level.INFO);
            Log.ASR.Info("=========================");

            // ActionPack name seems okay, but is it a FILE or a FOLDER?
            if (File.Exists(actionpack))
            {
                // A path to an existing file is used as it is.
                xmlpath = actionpack;
            }
            else if (Directory.Exists(actionpack))
            {
                // For a folder, the file name is the folder's last segment plus ".asr.xml".
                // Example: C:\out\Web tries C:\out\Web\Web.asr.xml, then
                // C:\out\Web\ActionPack\Web.asr.xml, the layout Pass4 writes.
                var filename = Path.GetFileName(actionpack + ".asr.xml");
                xmlpath = Path.Combine(actionpack, filename);
                if (!File.Exists(xmlpath))
                {
                    xmlpath = Path.Combine(actionpack, "ActionPack", filename);
                }
            }

            // Does it exist now?
            if (!File.Exists(xmlpath))
            {
                // The message shows the argument as typed, not the resolved xmlpath.
                RuntimeFeedback.ErrorEvent("Specified ActionPack XML '{0}' not found - unable to proceed.", actionpack);
                return -2;
            }

            // Get ActionPack name from XML filename
            string prefix = Path.GetFileNameWithoutExtension(xmlpath);
            // Two extension strips turn "Web.asr.xml" into "Web". That name is announced and
            // passed on to _Import, which lower-cases it for Transfer.
            prefix = Path.GetFileNameWithoutExtension(prefix);

            RuntimeFeedback.InfoEvent("Importing ActionPack '{0}' from '{1}'...", prefix, xmlpath);
            var model = Generated.Register(true);
            var provider = new EntityXMLFileStreamProvider();
            // The pack XML is loaded with the same model and loader as any EntityXML file.
            var srcCtx = _LoadConfig(xmlpath, provider, model);
            if (srcCtx == null)
            {
                RuntimeFeedback.ErrorEvent("Failed to load actionpack - unable to proceed.");
                return -2;
            }

            // The destination gets its own provider instance, separate from the one used to read
            // the pack.
            var dstprovider = new EntityXMLFileStreamProvider();
            // An explicit -EntityXML is used only when that file exists; otherwise the installed
            // configuration is the destination.
            if (!string.IsNullOrEmpty(target) && File.Exists(target))
            {
                // override config destination
                var dstCtx = _LoadConfig(target, dstprovider, model);
                _Import(prefix, srcCtx, dstCtx, whatif);
                _StoreConfig(target, dstprovider, dstCtx);
            }
            else
            {
                // take config destination
                var appEnv = _GetAppEnv();
                var dstCtx = _LoadInstalledConfig(appEnv, dstprovider, model);
                // Returns -2 only when the installed configuration could not be loaded; otherwise
                // the store step runs whatever Transfer returned.
                if (_Import(prefix, srcCtx, dstCtx, whatif) < 0 && dstCtx == null)
                {
                    return -2;
                }
                // Writes the merged configuration back to the installed EntityXML path found
                // through the registry.
                _StoreInstalledConfig(appEnv, dstprovider, dstCtx);
            }

            RuntimeFeedback.SuccessEvent("ActionPack '{0}' imported.", prefix);
            return 0;
        }
        /// <summary>
        /// Takes every entity of the listed types from the source context and transfers them into
        /// dstctx under the lower-cased pack name. It returns -2 when dstctx is null and Transfer's
        /// result otherwise; ParamValueItems are counted for the message but not passed to
        /// Transfer.
        /// </summary>
        private static int _Import(string actionpack, EntityContext srcctx, EntityContext dstctx, bool whatif)
        {
            if (dstctx == null)
            {
                RuntimeFeedback.ErrorEvent("Failed to load config - unable to proceed.");
                return -2;
            }
            // Each list is materialised once so that its count and its array come from the same
            // set.
            var bizActions = srcctx.GetEntities<ActionContextItem>().ToList();
            var bizParams = srcctx.GetEntities<ParamValueItem>().ToList();
            var queries = srcctx.GetEntities<ISelection>().ToList();
            var scripts = srcctx.GetEntities<ScriptProxy>().ToList();
            var paramss = srcctx.GetEntities<ParamProxy>().ToList();

            RuntimeFeedback.InfoEvent("Importing {0} Actions with {1} ParamValues, {2} Queries, {3} Scripts with {4} Parameters...", bizActions.Count, bizParams.Count, queries.Count, scripts.Count, paramss.Count);
            return ImportHelper.Transfer(dstctx, bizActions.ToArray(), queries.ToArray(), scripts.ToArray(), paramss.ToArray(), actionpack.ToLowerInvariant(), whatif);
        }


        /// <summary>
        /// $ AdminUtil.exe SHRINK -XML <EntityXMLFile>
        /// </summary>
        private static int ExecSHRINK(string[] args)
        {
            // Exit codes for SHRINK: -1 no options, -2 EntityXML missing, 0 success.
            var p = new CommandLine();
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            p.DefineStringParameter("-XML", "ScriptRunner EntityXML file", "scrEntities.xml");

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe SHRINK [-log] -XML <entityXMLFile>");
                Console.WriteLine("          Shrink ScriptRunner EntityXML file.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }
            p.Load(args);
            var log = p.GetBoolParameter("-log");
            string entityxmlpath = p.GetStringParameter("-XML");
            _InitLogging(log);
            // DEBUG is set here, so this command gives the most detailed logging of all the
            // commands.
            Log.SetLogLevel(Log.Level.DEBUG);

            var model = Generated.Register(true);
            var provider = new EntityXMLFileStreamProvider();
            // The file is first loaded in full through the normal loader, so shrinking works on
            // the loaded context.
            var ctx = _LoadConfig(entityxmlpath, provider, model);
            if (ctx == null)
            {
                RuntimeFeedback.ErrorEvent("Failed to load config - unable to proceed.");
                return -2;
            }

            // Actual shrink
            var serializer = new SerializerXML(entityxmlpath);
            // The context is saved through a serializer with ShrinkMode set, rather than through
            // EntityXMLHandler, and the output overwrites the file that was read.
            serializer.ShrinkMode = true;
            // The using block disposes the writer before "Done." is reported.
            using (TextWriter tw = provider.GetEntityXMLStreamToWrite(entityxmlpath))
            {
                serializer.SaveEntities(ctx, tw);
            }

            RuntimeFeedback.SuccessEvent("Done.");
            return 0;
        }

        /// <summary>
        /// $ AdminUtil.exe EVENTLOG -install|-uninstall
        /// </summary>
        private static int ExecEVENTLOG(string[] args)
        {
            // Exit codes for EVENTLOG: -1 no options or blank source, 0 otherwise, even when
            // registering or unregistering did not succeed.
            var p = new CommandLine();
            p.DefineBoolParameter("-install", "Register EventLog source to the Windows/Application EventLog", false);
            p.DefineBoolParameter("-uninstall", "Unregister EventLog source from the Windows/Application EventLog", false);
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);
            // The default source comes from AppStrings.EventlogSource, so -source is needed only
            // for a different name.
            p.DefineStringParameter("-source", "Optional: Explicit Eventlog 'source' string, default ScriptRunner", AppStrings.EventlogSource);

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe EVENTLOG -install|-uninstall [-log] [-source <eventlog source>]");
                Console.WriteLine("          Register/unregister ScriptRunner Eventlog source.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }

            p.Load(args);
            bool install = p.GetBoolParameter("-install");
            bool uninstall = p.GetBoolParameter("-uninstall");
            bool log = p.GetBoolParameter("-log");
            string source = p.GetStringParameter("-source");

            // Init logging
            _InitLogging(log);

            // The blank check runs after parsing, so "-source" with a blank value is rejected with
            // -1.
            if (string.IsNullOrWhiteSpace(source))
            {
                RuntimeFeedback.ErrorEvent("Invalid Eventlog source parameter");
                return -1;
            }
            // Giving neither flag only prints a hint; nothing is changed and the command still
            // returns 0.
            if (!uninstall && !install)
            {
                RuntimeFeedback.InfoEvent("Use at least one of -install or -uninstall.");
            }

            // The unregister step runs before the register step, so with both flags the source is
            // first unregistered and then registered again.
            if (uninstall && EventlogWriter.UnregisterEventSource(source))
            {
                RuntimeFeedback.SuccessEvent("Eventlog source '{0}' successfully unregistered.", source);

            }
            // A success line appears only when the call returns true; a false result prints
            // nothing.
            if (install && EventlogWriter.RegisterEventSource(source))
            {
                RuntimeFeedback.SuccessEvent("Eventlog source '{0}' successfully registered.", source);
            }

            return 0;
        }

        /// <summary>
        /// $ AdminUtil.exe PM -install|-uninstall
        /// </summary>
        private static int ExecPM(string[] args)
        {
            // Exit codes for PM: -1 no options, otherwise 0. As in EVENTLOG, uninstall runs before
            // install, so both flags reinstall the counters.
            var p = new CommandLine();
            p.DefineBoolParameter("-install", "Install counters", false);
            p.DefineBoolParameter("-uninstall", "Uninstall counters", false);
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe PM -install|-uninstall [-log]");
                Console.WriteLine("          Install/uninstall current performance counters.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }

            p.Load(args);
            bool install = p.GetBoolParameter("-install");
            bool uninstall = p.GetBoolParameter("-uninstall");
            _InitLogging(p.GetBoolParameter("-log"));

            if (uninstall)
            {
                // The returned count of removed counter categories is reported as is.
                int deleted = PM.Uninstall();
                RuntimeFeedback.SuccessEvent("{0} counter categories uninstalled.", deleted);
            }
            if (install)
            {
                int added = PM.Install();
                RuntimeFeedback.SuccessEvent("{0} counter categories installed.", added);
            }

            return 0;
        }

        /// <summary>
        /// $ AdminUtil.exe WmiPing -address <name or IP> -timeout <ms>
        /// </summary>
        private static int ExecWmiPing(string[] args)
        {
            // Exit codes for WMIPING: -1 no options, otherwise the ping result's Status, where 0
            // means success.
            var p = new CommandLine();
            p.DefineStringParameter("-address", "Machine name or IP address to ping", "localhost");
            // The timeout is in milliseconds and defaults to 100.
            p.DefineIntParameter("-timeout", "Timeout [ms] (default 100ms)", 100);
            p.DefineBoolParameter("-log", "Optional: Write logfile", false);

            if (args.Length <= 1)
            {
                PrintUsageInitializer();
                Console.WriteLine("       ASRAdmin.exe WmiPing -address <machine> [-timeout <ms>] [-log]");
                Console.WriteLine("          Ping a computer name or IP address.");
                Console.WriteLine(p.GetParameterDescription());
                return -1;    // -1 is exit code for "parameters missing"
            }

            p.Load(args);
            string address = p.GetStringParameter("-address");
            int timeout = p.GetIntParameter("-timeout");
            _InitLogging(p.GetBoolParameter("-log"));

            // The status code decides both the output channel and the exit code.
            var res = NetworkInfo.DoPing(address, timeout);
            if (res.Status == 0)
            {
                RuntimeFeedback.SuccessEvent(res.Message);
            }
            else
            {
                RuntimeFeedback.ErrorEvent(res.Message);
            }

            return res.Status;
        }

        // Common functions


        private static AppEnv _GetAppEnv()
        {
            // SetServiceVariant is called before the Variant registry paths are read on the next
            // line.
            AppStrings.SetServiceVariant();
            // Settings are read from the LocalMachine hive, with both a Registry path and a
            // Registry32 path handed to INIRegistry.
            return new AppEnv(new INIRegistry(Com.JalteRix.Util.Windows.INIRegistry.RegistryHive.LocalMachine, AppStrings.Variant.Registry, AppStrings.Variant.Registry32));
        }
        private static EntityContext _LoadInstalledConfig(AppEnv appEnv, IEntityXMLStreamProvider provider, SchemaRegistry model)
        {
            // Returns null when the registry has no EntityXML setting or the file it names does
            // not exist, so callers need only one null check.
            string entityxmlpath = appEnv.GetEntityXMLPath();
            if (string.IsNullOrEmpty(entityxmlpath))
            {
                RuntimeFeedback.ErrorEvent("ASRAdmin: {0} not properly installed - no EntityXML setting.", AppStrings.Variant.ServiceName);
                return null;
            }
            if (!File.Exists(entityxmlpath))
            {
                RuntimeFeedback.ErrorEvent("ASRAdmin: Installed {0} EntityXML not found: '{1}'", AppStrings.Variant.ServiceName, entityxmlpath);
                return null;
            }

            var version = WinHelper.GetVersion();
            RuntimeFeedback.InfoEvent("ASRAdmin: Loading {0} {1} config from: {2}...", AppStrings.Variant.ServiceName, version, entityxmlpath);
            // The version in the message above is the tool's own version, not the configuration's.
            var ctx = EntityXMLHandler.LoadEntityXML(provider, entityxmlpath, model);
            RuntimeFeedback.InfoEvent("... {0} elements loaded.", ctx.Size);

            return ctx;
        }
        private static int _StoreInstalledConfig(AppEnv appEnv, IEntityXMLStreamProvider provider, EntityContext ctx)
        {
            // Checks again, like the loader, that the setting exists and the file is present. So
            // only an existing installed file is overwritten, never created; both failures return
            // -1.
            string entityxmlpath = appEnv.GetEntityXMLPath();
            if (string.IsNullOrEmpty(entityxmlpath))
            {
                RuntimeFeedback.ErrorEvent("ASRAdmin: {0} not properly installed - no EntityXML setting.", AppStrings.Variant.ServiceName);
                return -1;
            }
            if (!File.Exists(entityxmlpath))
            {
                RuntimeFeedback.ErrorEvent("ASRAdmin: Installed {0} EntityXML not found: '{1}'", AppStrings.Variant.ServiceName, entityxmlpath);
                return -1;
            }

            var version = WinHelper.GetVersion();
            RuntimeFeedback.InfoEvent("ASRAdmin: Storing {0} {1} config to: {2}...", AppStrings.Variant.ServiceName, version, entityxmlpath);
            // The return value is SaveEntityXML's result, while the message shows the context
            // size.
            var ret = EntityXMLHandler.SaveEntityXML(ctx, provider, entityxmlpath);
            RuntimeFeedback.InfoEvent("... {0} elements stored.", ctx.Size);

            return ret;
        }

        private static EntityContext _LoadConfig(string entityXMLPath, IEntityXMLStreamProvider provider, SchemaRegistry model)
        {
            // An empty path and a missing file get the same message and null result.
            if (string.IsNullOrEmpty(entityXMLPath) || !File.Exists(entityXMLPath))
            {
                RuntimeFeedback.ErrorEvent("ASRAdmin: Destination EntityXML not found: '{0}'", entityXMLPath);
                return null;
            }

            RuntimeFeedback.InfoEvent("ASRAdmin: Loading config from: {0}...", entityXMLPath);
            // The context comes from the given provider and the registered model; its size is
            // printed as the number of loaded elements.
            var ctx = EntityXMLHandler.LoadEntityXML(provider, entityXMLPath, model);
            RuntimeFeedback.InfoEvent("... {0} elements loaded.", ctx.Size);

            return ctx;
        }

        private static int _StoreConfig(string entityXMLPath, IEntityXMLStreamProvider provider, EntityContext ctx)
        {
            // Like the installed-config store, this only overwrites an existing file and returns
            // -1 otherwise.
            if (string.IsNullOrEmpty(entityXMLPath) || !File.Exists(entityXMLPath))
            {
                RuntimeFeedback.ErrorEvent("ASRAdmin: Destination EntityXML path missing! Can't write.");
                return -1;
            }

            var version = WinHelper.GetVersion();
            RuntimeFeedback.InfoEvent("ASRAdmin: Storing config to: {0}...", entityXMLPath);
            // Returns SaveEntityXML's result.
            var ret = EntityXMLHandler.SaveEntityXML(ctx, provider, entityXMLPath);
            RuntimeFeedback.InfoEvent("... {0} elements stored.", ctx.Size);

            return ret;
        }

    }
}
