/*
 * Sets up and maintains the application's entity configuration. It ensures the well-known roles
 * and built-in connectors exist with their expected rights and defaults, creates or loads the
 * EntityXML handler, checks and stamps the product name and version records, repairs pointers, and
 * keeps a last-known-good copy of the config file. Companion helpers pack run flags into an int
 * array laid out as [wait time, bit flags] and run options into a string array laid out as [param
 * set, reason, notis]. They also map execution sources to display names and key queue elements by
 * an entity's ID or a job's RT_DBID.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.Helper;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Settings;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;


namespace Com.JalteRix.VSR.Base.Services
{

    /// <summary>
    /// Stateless helpers: every method works only on the context, handler or environment passed in.
    /// </summary>
    public static class ConfigHelper
    {

        /* Config Helper: Roles, Connectors */
        /* ********************************** */

        public static bool GrantDefaultRoles(EntityContext ctx)
        {
            bool LIsNew_RA = false;
            bool LIsNew_RO = false;
            bool LIsNew_RT = false;
            bool LIsNew_RU = false;
            // The out flag from __GrantEntity is treated throughout as "entity was newly created".
            // Rights and display names are rewritten on every call, so any manual edits to these
            // four built-in roles are overwritten.
            SetAdminRoleRights(ctx.__GrantEntity<Role>(WellKnownIDs.ID_ROLE_ADMIN, out LIsNew_RA), AppStrings.RBAC.ROLE_ADMIN_DISPLAYNAME);
            SetOperatorRoleRights(ctx.__GrantEntity<Role>(WellKnownIDs.ID_ROLE_OPERATOR, out LIsNew_RO), AppStrings.RBAC.ROLE_OPERATOR_DISPLAYNAME);
            // The team role starts as a full admin role and then loses licence, role and tag
            // editing. Those three assignments must come after SetAdminRoleRights, which would
            // otherwise turn them back on.
            Role ResRole = ctx.__GrantEntity<Role>(WellKnownIDs.ID_ROLE_TEAM, out LIsNew_RT);
            SetAdminRoleRights(ResRole, AppStrings.RBAC.ROLE_TEAM_DISPLAYNAME);
            ResRole.LicEditor = false; ResRole.RoleEditor = false; ResRole.TagEditor = false;
            SetOperatorRoleRights(ctx.__GrantEntity<Role>(WellKnownIDs.ID_ROLE_ENDUSER, out LIsNew_RU), AppStrings.RBAC.ROLE_ENDUSER_DISPLAYNAME);
            // True if at least one of the four roles was new on this call.
            return (LIsNew_RA || LIsNew_RO || LIsNew_RT || LIsNew_RU);
        } // GrantDefaultRoles

        private static void SetAdminRoleRights(Role role, string displayname)
        {
            // Resetting first makes the result independent of the role's previous state: only the
            // rights listed below end up true.
            ResetRoleRights(role, displayname);
            role.ActionEditor = true; role.ActionOperator = true; role.CredsEditor = true; role.LicEditor = true;
            role.RoleEditor = true; role.ScriptEditor = true; role.TagEditor = true; role.TargetEditor = true;
            role.ConnectEditor = true; role.SelectionEditor = true;
        } // SetAdminRoleRights

        private static void SetOperatorRoleRights(Role role, string displayname)
        {
            // Operators get exactly one right, ActionOperator, after all others are cleared.
            ResetRoleRights(role, displayname);
            role.ActionOperator = true;
        } // SetOperatorRoleRights

        /// <summary>
        /// Clears every bool-typed data property in the Role schema through reflection-like schema
        /// access, not only the rights named in this class, so a bool property added to Role later
        /// also starts false here.
        /// </summary>
        private static void ResetRoleRights(Role role, string displayname)
        {
            role.DisplayName = displayname;
            foreach (SchemaDataProperty el in Role.Schema.DataProperties)
            {
                if (el.ClrType == typeof(bool))
                {
                    el.SetData(role, false);
                }
            }
        } // ResetRoleRights

        /// <summary>
        /// Lists granted rights in a fixed order and always ends with "Everyone". For example, an
        /// operator role yields ["ActionOperator", "Everyone"] and a role with no rights yields
        /// ["Everyone"].
        /// </summary>
        public static string[] GetRoleStrings(this Role role)
        {
            List<string> list = new List<string>();
            if (role.ActionEditor) { list.Add("ActionEditor"); }
            if (role.ActionOperator) { list.Add("ActionOperator"); }
            if (role.CredsEditor) { list.Add("CredsEditor"); }
            if (role.LicEditor) { list.Add("LicEditor"); }
            if (role.RoleEditor) { list.Add("RoleEditor"); }
            if (role.ScriptEditor) { list.Add("ScriptEditor"); }
            if (role.TagEditor) { list.Add("TagEditor"); }
            if (role.TargetEditor) { list.Add("TargetEditor"); }
            if (role.ConnectEditor) { list.Add("ConnectEditor"); }
            if (role.SelectionEditor) { list.Add("SelectionEditor"); }
            list.Add("Everyone");
            return list.ToArray();
        } // GetRoleStrings

        public static void SetupBuiltInConnectors(AppEnv appenv, EntityContext ctx)
        {
            bool LIsNew = false;
            // self
            WebSvcConnect webSvcSelf = ctx.__GrantEntity<WebSvcConnect>(WellKnownIDs.ID_CONNECT_WSELF, out LIsNew);
            webSvcSelf.DisplayName = AppStrings.WebSvcConnectorSelf;
            webSvcSelf.SourceIP = AppStrings.WebSvcConnectorSelfIP;
            // vc
            VCConnect vcConnect = ctx.__GrantEntity<VCConnect>(WellKnownIDs.ID_CONNECT_VC, out LIsNew);
            vcConnect.DisplayName = AppStrings.VCConnector;
            // The script folder and module list are taken from the environment each time. The
            // module list is joined with commas, so modules A and B become "A,B"; an empty list
            // gives "". The VC connector is also reactivated on every call.
            vcConnect.ScriptLibraryFolder = appenv.GetScriptMgrFolder();
            vcConnect.LIST_ImportModules = String.Join(",", appenv.GetImportModules());
            vcConnect.Active = true;
        } // SetupBuiltInConnectors

        // Add-on Connectors SQL, EOut, EIn, PWD
        //   default to inactive (except for SQL)
        public static void SetupBuiltInConnectors_Addon(AppEnv appenv, EntityContext ctx)
        {
            bool LIsNew = false;
            // addon: sql
            SQLConnect sqlConnect = ctx.__GrantEntity<SQLConnect>(WellKnownIDs.ID_CONNECT_SQL, out LIsNew);
            sqlConnect.DisplayName = AppStrings.SQLConnector;
            // addon: emailOut
            LIsNew = false;
            EmailOutConnect eoutConnect = ctx.__GrantEntity<EmailOutConnect>(WellKnownIDs.ID_CONNECT_EOUT, out LIsNew);
            if (eoutConnect != null)
            {
                eoutConnect.DisplayName = AppStrings.EOutConnector;
                // The display name is refreshed on every call, but defaults apply only when the
                // connector is new, so later user settings survive. A new outgoing-mail connector
                // starts inactive on port 587 with TLS, anonymous, with empty host, sender and
                // user.
                if (LIsNew) { eoutConnect.Active = false; eoutConnect.Host = ""; eoutConnect.Port = 587; eoutConnect.UseTLS = true; eoutConnect.Timeout = 100; eoutConnect.UseCredAsSender = true; eoutConnect.Sender = ""; eoutConnect.CredUser = ""; eoutConnect.Anonymous = true; }
            }
            // addon: emailIn
            LIsNew = false;
            EmailInConnect einConnect = ctx.__GrantEntity<EmailInConnect>(WellKnownIDs.ID_CONNECT_EIN, out LIsNew);
            if (einConnect != null)
            {
                einConnect.DisplayName = AppStrings.EInConnector;
                // A new incoming-mail connector starts inactive on port 993 with SSL. Its in/done
                // folders and idle minutes come from AppStrings defaults.
                if (LIsNew) { einConnect.Active = false; einConnect.Port = 993; einConnect.UseSSL = true; einConnect.Timeout = 100; einConnect.DoneFolder = AppStrings.IMAPDoneStringDefault; einConnect.InFolder = AppStrings.IMAPInStringDefault; einConnect.IdleMinutes = AppStrings.IMAPIdleDefault; }
            }
            // addon: pwd
            LIsNew = false;
            PwdConnect pwdConnect = ctx.__GrantEntity<PwdConnect>(WellKnownIDs.ID_CONNECT_PWD, out LIsNew);
            if (pwdConnect != null)
            {
                pwdConnect.DisplayName = AppStrings.PasswordConnector;
                // A new password connector starts inactive with port 0, SSL, empty host and user,
                // and the PwdServer.Thycoticv4Secrets API value.
                if (LIsNew) { pwdConnect.Active = false; pwdConnect.Host = ""; pwdConnect.Port = 0; pwdConnect.UseSSL = true; pwdConnect.Timeout = 100; pwdConnect.CredUser = ""; pwdConnect.PwdAPI = PwdServer.Thycoticv4Secrets; pwdConnect.RT_StatusInfo = ""; }
            }
        } // SetupBuiltInConnectors_Addon


        /* Config Helper: Load/Create EntityXML */
        /* ********************************** */

        public static LicInfo GetLicInfo(EntityContext ctx)
        {
            // Returns the first LicInfo entity, or null when none exists.
            return ctx.GetEntities<LicInfo>(false).ToList().FirstOrDefault();
        } // GetLicInfo

        public static EntityXMLHandler CreateHandlerAndLoadConfig(AppEnv env, ISchemaRegistry model, string entityXMLFile, string secFileOption = "")
        {
            // The version is read once and passed to whichever handler form is built.
            var ver = WinHelper.GetVersion(true);
            // In config mode the EntityXML is loaded eagerly through the static LoadEntityXML and
            // wrapped. Otherwise the handler is built from the schema model, and secFileOption is
            // passed along only on that path.
            if (AppEnv.ConfigMode)
            {
                IEntityXMLStreamProvider provider = new EntityXMLFileStreamProvider();
                return new EntityXMLHandler(
                    EntityXMLHandler.LoadEntityXML(provider, entityXMLFile, model), provider, entityXMLFile,
                    ver);
            }
            return new EntityXMLHandler(
                model, new EntityXMLFileStreamProvider(), entityXMLFile,
                secFileOption, ver, null);
        } // CreateHandlerAndLoadConfig

        public static void CheckHandlerProduct(EntityContext ctx, string entityXMLFile, string checkedproductname, string productname_alt = null)
        {
            // A missing product name record means the file was not written by this product setup,
            // so loading stops with an ArgumentException naming the file.
            var cfg_productname = AppConfigHelper.ReadProductNameCfg(ctx);
            if (cfg_productname == null)
            {
                throw new ArgumentException("FATAL: Invalid EntityXML file - product name missing: "+ entityXMLFile);
            }
            var altname = cfg_productname.CfgValue1;
            // Accepts an alternate stored name by rewriting it to the checked name; any other
            // mismatch throws. For example, with checked "X" and alternate "Y", a stored "Y"
            // becomes "X", a stored "X" passes, and a stored "Z" throws. A null or empty alternate
            // skips the rewrite.
            if (!string.IsNullOrEmpty(productname_alt) && productname_alt.Equals(altname))
            {
                cfg_productname.CfgValue1 = checkedproductname;
            }
            else if (!checkedproductname.Equals(altname))
            {
                throw new ArgumentException(string.Format("FATAL: Invalid EntityXML file - wrong product ('{0}', '{1}', {2})", checkedproductname, altname, entityXMLFile));
            }
        } // CheckHandlerProduct

        public static EntityXMLHandler CreateHandlerAndNewConfig(EntityContext ctx, string entityXMLFile, Version productversion)
        {
            IEntityXMLStreamProvider provider = new EntityXMLFileStreamProvider();
            // Builds the handler around an already populated context instead of loading from the
            // file.
            return new EntityXMLHandler(ctx, provider, entityXMLFile, productversion);
        } // CreateHandlerAndNewConfig

        public static bool VersionStamp(IEntitiesHandler handler, string productname, Version productversion)
        {
            var ctx = handler.GetCtx();
            // Writes a version record only when none exists and reports whether it did. An
            // existing stamp is never changed here; version changes are recorded as separate
            // update records by WriteUpdateRecord.
            if (AppConfigHelper.ReadProductVersionCfg(ctx) != null)
            {
                return false;
            }
            AppConfigHelper.AddProductVersionCfg(ctx, productversion).DisplayName = productname;
            return true;
        } // VersionStamp

        public static void GrantDefaultAppConfigs(EntityContext ctx, string checkedproductname, string displayproductname)
        {
            // SchemaVersion
            AppConfig cfg_schemaver = AppConfigHelper.ReadSchemaVersionCfg(ctx);
            // Missing records are created as private entities and published. Existing or new,
            // their type and values are then overwritten on every call.
            if (cfg_schemaver == null)
            {
                cfg_schemaver = ctx.CreatePrivateEntity<AppConfig>();
                cfg_schemaver.Publish();
            }
            cfg_schemaver.CfgType = AppConfigHelper.APPCFG_TYPE_SCHEMAVERSION;
            cfg_schemaver.DisplayName = AppStrings.Company;
            // Formatted as "major.minor", so major 3 and minor 2 give "3.2".
            cfg_schemaver.CfgValue1 = String.Format("{0}.{1}", AppStrings.SchemaVersionMaj, AppStrings.SchemaVersionMin);
            // ProductName
            AppConfig cfg_productname = AppConfigHelper.ReadProductNameCfg(ctx);
            if (cfg_productname == null)
            {
                cfg_productname = ctx.CreatePrivateEntity<AppConfig>();
                cfg_productname.Publish();
            }
            cfg_productname.CfgType = AppConfigHelper.APPCFG_TYPE_PRODUCTNAME;
            cfg_productname.DisplayName = displayproductname;
            // This is the stored value that CheckHandlerProduct later compares against.
            cfg_productname.CfgValue1 = checkedproductname;
        } // GrantDefaultAppConfigs

        public static string GetProductDisplayName(IEntitiesHandler handler)
        {
            return AppConfigHelper.ReadProductDisplayName(handler.GetCtx());
        } // GetProductDisplayName

        public static string FixProductDisplayName(EntityContext ctx, string from, string to)
        {
            AppConfig cfg_productname = AppConfigHelper.ReadProductNameCfg(ctx);
            // Without a product name record nothing is created; the target name is simply
            // returned.
            if (cfg_productname == null)
            {
                return to;
            }
            // The name is replaced only when it is empty or still equals the old default, so a
            // custom display name is kept. The method returns whatever name ends up stored.
            if (string.IsNullOrEmpty(cfg_productname.DisplayName) || cfg_productname.DisplayName.Equals(from))
            {
                cfg_productname.DisplayName = to;
            }
            return cfg_productname.DisplayName;
        } // FixProductDisplayName

        public static Version WriteUpdateRecord(IEntitiesHandler handler, string productname, Version productversion, Version fromVer, Version toVer)
        {
            // Appends a schema update record tagged with the product name, then returns toVer so
            // the caller can continue from the new version.
            AppConfigHelper.AddSchemaUpdate(handler.GetCtx(), productversion, fromVer, toVer).DisplayName = productname;
            return toVer;
        } // WriteUpdateRecord

        public static int FilterConfig(EntityContext ctx)
        {
            ASRuntime elapsed = new ASRuntime();
            /* 1. Pointer Fixes */
            int removedptrcnt = ctx.VerifyNavLPointers();
            foreach (EntitySchema schema in ctx.GetRegisteredSchemata().Where(schema => schema.IsMNEntityType()))
            {
                removedptrcnt += ctx.VerifyMNEntities(schema);
            }
            // The warning is logged only when something was removed, including the elapsed time; a
            // clean config logs nothing.
            if (removedptrcnt > 0)
            {
                Log.ASR.WarnFormat("Startup Config Health Check: Found {0} invalid NavL / MN entries. ({1})", removedptrcnt, elapsed.Elapsed);
            }
            return removedptrcnt;
        } // FilterConfig

        public static void BackupConfig(IEntitiesHandler handler, string entityXML, string entityXMLBackup)
        {
            // 1. CHECK primary entityXML, restore if corrupt and backup available
            if (handler.IsLoadedFromSecondary)
            {
                Log.ASR.InfoFormat("Info: Repairing primary config {0}", entityXML);
                handler.SaveChanges(true);
            }
            // 2. CREATE/REFRESH backup config if primary loaded
            else
            {
                _MakeBackup(entityXML, entityXMLBackup);
            }
        } // BackupConfig

        private static bool _MakeBackup(string from, string to)
        {
            // Before the backup is overwritten, it is copied to "<backup>.pre", so one older
            // generation is kept.
            var suffix_pre = ".pre";
            try
            {
                FileInfo orig = new FileInfo(from);
                FileInfo backup = new FileInfo(to);
                long sourceLength = orig.Exists ? orig.Length : 0;
                long destinationLength = backup.Exists ? backup.Length : 0;
                // Copies only when the source exists, is non-empty, and differs in length from the
                // backup. For example, a 1200-byte config against an 1100-byte backup is copied. A
                // changed file with the same length, or an empty or missing source, is not copied.
                if (sourceLength != 0 && sourceLength != destinationLength)
                {
                    Log.ASR.InfoFormat("Creating last-known-good config '{0}'...", to);
                    if (backup.Exists) { backup.CopyTo(to+suffix_pre, true); }
                    orig.CopyTo(to, true);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // Any I/O error is logged and reported as false; this method never throws.
                Log.ASR.WarnFormat(ex, "Error creating last-known-good config '{0}'", to);
            }
            return false;
        } // _MakeBackup


        /* Service Helper */
        /* ********************************** */

        // Provides open connection for remote client
        public static UriBuilder GetServiceBase(AppEnv env, string localhost, bool forServer = false)
        {
            // The scheme follows the environment's SSL setting. The port is the configured one
            // unless the server-side check below replaces it.
            bool https = env.UseSSL();
            int port = env.GetIPPort();

            // Only server callers probe the port. If it is taken, the next free port is searched
            // from port+1 (for example, 32765 busy starts the search at 32766). The new port is
            // persisted through SetIPPort and used even if persisting returns false.
            if (forServer && !NetworkInfo.IsTcpPortAvailable(port))
            {
                Log.ASR.DebugFormat("IP port {0} not available.", port);
                int portnew = NetworkInfo.GetAvailableTcpPort(port + 1);
                if (env.SetIPPort(portnew))
                {
                    Log.ASR.InfoFormat("Set new IP Port: {0}", portnew);
                }
                port = portnew;
            }
            var uribuilder = new UriBuilder(https ? "https" : "http", localhost, port);
            return uribuilder;
        }

        // Provides open connection for remote client
        public static Uri GetServiceBaseURI(AppEnv env, bool forServer = false)
        {
            // Uses the environment's server host. With forServer set, this call can change the
            // stored port.
            var hostname = env.ServerHost();
            return GetServiceBase(env, hostname, forServer).Uri;
        }

        // Used by IISHost, Telerik Controls
        //   * odata_uri starts with service base (http://localhost:32765/odata)
        public static Uri GetServiceODataUri(AppEnv env, string hostname = null)
        {
            // An explicit hostname wins over the UI host. forServer is never passed here, so this
            // path never reassigns the port.
            var localhost = !string.IsNullOrEmpty(hostname)? hostname : env.UIHost();
            var uribuilder = GetServiceBase(env, localhost);
            uribuilder.Path = AppStrings.ODataRoute;
            return uribuilder.Uri;
        }

        public static Uri GetSTSODataUri(STSOptions opt, string localhost)
        {
            // Returns null when STS is disabled. Otherwise the URI uses https unless ForceHttp is
            // set, and takes its port from the STS options rather than from the environment.
            if (opt.STSEnable)
            {
                var uribuilder = new UriBuilder(opt.ForceHttp ? "http" : "https", localhost, opt.LocalPort, AppStrings.ODataRoute);
                return uribuilder.Uri;
            }
            return null;
        } // GetSTSODataUri
    } // ConfigHelper


    // RunFlags helper functions

    public static class RunFlagsHelper
    {
        /// <summary>
        /// A run-flags array stores the wait time at index 0 and a bitmask at index 1; a null or
        /// shorter array reads as 0 for the missing parts.
        /// </summary>
        public static readonly int RUNFLAGS_WAITTIME = 0;
        public static readonly int RUNFLAGS_FLAGS = 1;
        public static readonly int RUNFLAGS_STAGEMODEMASK = 0x01;
        public static readonly int RUNFLAGS_ISQUERYMASK = 0x02;
        public static readonly int RUNFLAGS_ISLOCALMASK = 0x04;
        /// <summary>
        /// These three masks use high bits 28, 29 and 30 (0x10000000, 0x20000000, 0x40000000),
        /// separate from the low execution bits.
        /// </summary>
        public static readonly int RUNFLAGS_DELEGATEDMASK = 0x010000000;
        public static readonly int RUNFLAGS_NONINTERACTIVEMASK = 0x020000000;
        public static readonly int RUNFLAGS_SCHEDULEDMASK = 0x040000000;

        public static bool hasRunflags(int[] runFlags)
        {
            // True once the wait-time slot exists, even without a flags slot.
            return (runFlags != null && runFlags.Length > 0);
        } // hasRunflags

        public static bool hasFlags(int[] runFlags)
        {
            // Requires at least two elements, so the flags index can be read.
            return (runFlags != null && runFlags.Length > RUNFLAGS_FLAGS);
        } // hasFlags

        public static int getWaitTime(int[] runFlags)
        {
            return hasRunflags(runFlags) ? runFlags[RUNFLAGS_WAITTIME] : 0;
        } // getWaitTime

        public static int getFlags(this int[] runFlags)
        {
            return hasFlags(runFlags) ? runFlags[RUNFLAGS_FLAGS] : 0;
        } // getFlags

        public static bool isFlagSet(int[] runFlags, int flagmask)
        {
            // Every bit of the mask must be set. A combined mask such as 0x03 is true only when
            // both stage and query bits are on.
            return hasFlags(runFlags) && ((runFlags[RUNFLAGS_FLAGS] & flagmask) == flagmask);
        } // isFlagSet

        public static int[] setFlag(int[] runFlags, int flagmask, bool value = true)
        {
            // With a flags slot, the array is changed in place and the same instance is returned,
            // so other holders of the array see the change.
            if (hasFlags(runFlags))
            {
                int flags = getFlags(runFlags);
                if (value) { flags = flags | flagmask; }
                else if ((flags & flagmask) == flagmask) { flags = flags - flagmask; }
                runFlags[RUNFLAGS_FLAGS] = flags;
                return runFlags;
            }
            else if (value)
            {
                // A short array gets a new two-element array that keeps the wait time, so [5] with
                // mask 0x02 becomes [5, 2]. Clearing on a null or short array returns it
                // unchanged, and that may be null.
                return new int[] { getWaitTime(runFlags), flagmask };
            }
            return runFlags;
        } // setFlag

        public static bool isStageMode(int[] runFlags)
        {
            return isFlagSet(runFlags, RUNFLAGS_STAGEMODEMASK);
        } // isStageMode

        public static bool isQueryExec(this int[] runFlags)
        {
            return isFlagSet(runFlags, RUNFLAGS_ISQUERYMASK);
        } // isQueryExec

        public static int[] setQueryExec(int[] runFlags, bool value = true)
        {
            return setFlag(runFlags, RUNFLAGS_ISQUERYMASK, value);
        } // setQueryExec

        public static bool isLocalExec(int[] runFlags)
        {
            return isFlagSet(runFlags, RUNFLAGS_ISLOCALMASK);
        } // isLocalExec

        public static int[] setLocalExec(this int[] runFlags, bool value)
        {
            return setFlag(runFlags, RUNFLAGS_ISLOCALMASK, value);
        } // setLocalExec


        public static bool isNonInteractive(int[] runFlags)
        {
            return isFlagSet(runFlags, RUNFLAGS_NONINTERACTIVEMASK);
        } // isNonInteractive

        public static bool isDelegated(int[] runFlags)
        {
            return isFlagSet(runFlags, RUNFLAGS_DELEGATEDMASK);
        } // isDelegated

        public static bool isScheduled(int[] runFlags)
        {
            return isFlagSet(runFlags, RUNFLAGS_SCHEDULEDMASK);
        } // isScheduled

        public static int[] InitFlagsNonInteractive(int[] runFlags = null)
        {
            // Any previous flags are discarded; only the wait time carries over.
            return new int[] { getWaitTime(runFlags), RUNFLAGS_NONINTERACTIVEMASK };
        } // InitFlagsNonInteractive

        public static int[] InitFlagsScheduled()
        {
            // Scheduled runs always start with wait time 0.
            return new int[] { 0, RUNFLAGS_SCHEDULEDMASK };
        } // InitFlagsScheduled

        public static int[] InitFlagsInteractive(int[] runFlags, bool delegated = false, bool allowStaged = false)
        {
            // Always builds a new array and never modifies the input.
            var altFlags = new int[] { getWaitTime(runFlags), 0 };
            var thisFlags = 0;
            // Delegation takes priority over staging. Stage mode is kept only when allowed and
            // already set in the input. For example, input [10, 0x05] with allowStaged gives [10,
            // 0x01], and with delegated gives [10, 0x10000000].
            if (delegated) { thisFlags += RUNFLAGS_DELEGATEDMASK; }
            else if (allowStaged && isStageMode(runFlags)) { thisFlags += RUNFLAGS_STAGEMODEMASK; }
            altFlags[RUNFLAGS_FLAGS] = thisFlags;
            return altFlags;
        } // InitFlagsInteractive
    } // RunFlagsHelper


    // RunOptions helper functions

    public static class RunOptionsHelper
    {
        /// <summary>
        /// A run-options array holds the parameter set at index 0, the reason at 1 and the
        /// notification value at 2.
        /// </summary>
        public static readonly int RUNOPTIONS_PARAMSET = 0;
        public static readonly int RUNOPTIONS_REASON = 1;
        public static readonly int RUNOPTIONS_NOTIS = 2;

        public static string[] Create(string ParamSet, string Reason, string Notis = "")
        {
            return new string[] { ParamSet, Reason, Notis };
        } // Create

        private static string _getValueOrEmpty(string[] options, int idx)
        {
            // Null arrays, arrays too short for the index, and null entries all read as "", so
            // callers never receive null.
            return (options != null && options.Length > idx && options[idx] != null) ? options[idx] : "";
        } // _getValueOrEmpty

        public static string getParamSetOrEmpty(string[] options)
        {
            return _getValueOrEmpty(options, RUNOPTIONS_PARAMSET);
        } // getParamSetOrEmpty

        public static bool hasParamSet(string[] options)
        {
            return !string.IsNullOrEmpty(getParamSetOrEmpty(options));
        } // hasParamSet

        public static string getReasonOrEmpty(this string[] options)
        {
            return _getValueOrEmpty(options, RUNOPTIONS_REASON);
        } // getReasonOrEmpty

        public static string getNotisOrEmpty(this string[] options)
        {
            return _getValueOrEmpty(options, RUNOPTIONS_NOTIS);
        } // getNotisOrEmpty

        public static string[] setParamSet(string[] options, string value)
        {
            // Changes a non-empty array in place. A null or empty array is replaced by a
            // one-element array, after which reason and notis read as "".
            if (options != null && options.Length > RUNOPTIONS_PARAMSET)
            {
                options[RUNOPTIONS_PARAMSET] = value;
                return options;
            }
            else
            {
                return new string[] { value };
            }
        } // setParamSet
    } // RunOptionsHelper


    // Running action or query
    public static class RunSource
    {
        /// <summary>
        /// Unknown sources use the empty string, which is also the fallback below.
        /// </summary>
        public static readonly string SourceUnknown = "";
        public static readonly string SourceAppAdmin = AppStrings.ProductName_AdminApp;
        public static readonly string SourceAppDelegate = AppStrings.ProductName_DelegateApp;
        public static readonly string SourceAppSelf = AppStrings.ProductName_SelfApp;
        public static readonly string SourceConnectorWeb = AppStrings.WebSvcConnector;
        public static readonly string SourceConnectorEIn = AppStrings.EInConnector;
        public static readonly string SourceScheduler = "Action Scheduler";
        public static readonly string SourceQueryCache = "Query Scheduler";
        public static readonly string SourceQueryInteractive = "Action Query";
        public static readonly string SourceQueryTest = "Query Test";

        public static string ExecutionSourceName(ExecutionSource exs)
        {
            switch (exs)
            {
                case ExecutionSource.AppAdmin: return SourceAppAdmin;
                case ExecutionSource.AppDelegate: return SourceAppDelegate;
                case ExecutionSource.AppSelf: return SourceAppSelf;
                case ExecutionSource.ConnectorWeb: return SourceConnectorWeb;
                case ExecutionSource.ConnectorEIn: return SourceConnectorEIn;
                case ExecutionSource.Scheduler: return SourceScheduler;
                case ExecutionSource.QueryScheduler: return SourceQueryCache;
                case ExecutionSource.QueryInteractive: return SourceQueryInteractive;
                case ExecutionSource.QueryTest: return SourceQueryTest;
                // Enum values not listed here map to the empty string.
                default: return SourceUnknown;
            }
        } // ExecutionSourceName
    } // RunSource


    // Queue elements for entities and jobs
    public class QueueEntity<T> : QueueElement<T> where T : BaseEntity
    {
        public QueueEntity(T instance) : base(instance) { }

        public QueueEntity(long id) : base(id) { }

        /// <summary>
        /// Plain entities are keyed by their ID.
        /// </summary>
        protected override long _GetID() { return Instance.ID; }
    } // QueueEntity
    
    public class MyQueueElement : QueueElement<JobControl>
    {
        public MyQueueElement(JobControl instance) : base(instance) { }

        public MyQueueElement(long id) : base(id) { }

        /// <summary>
        /// Jobs are keyed by RT_DBID rather than ID. This static helper is shared with the factory
        /// so that both derive the same key.
        /// </summary>
        protected override long _GetID() { return MyQueueElement.GetInstanceID(Instance); }

        public static long GetInstanceID(JobControl instance)
        {
            return instance.RT_DBID;
        }

        public static string GetInstanceName(JobControl instance)
        {
            // A job's name is its RT_DBID as a decimal string.
            return GetInstanceID(instance).ToString();
        }
    } // MyQueueElement

    public class MyQueueElementFactory : QueueElementFactory<JobControl>
    {
        public QueueElement<JobControl> Create(JobControl instance) { return new MyQueueElement(instance); }

        public QueueElement<JobControl> Create(long id) { return new MyQueueElement(id); }

        public long GetInstanceID(JobControl instance) { return MyQueueElement.GetInstanceID(instance); }

        public string GetInstanceName(JobControl instance) { return MyQueueElement.GetInstanceName(instance); }

        /// <summary>
        /// Formats as the quoted display name followed by the start time, for example 'Nightly'
        /// plus the StartUTC value.
        /// </summary>
        public string GetInstanceInfo(JobControl instance) { return string.Format("'{0}' {1}", instance.DisplayName, instance.StartUTC); }
    } // MyQueueElementFactory
} // Com.JalteRix.VSR.Base.Services
