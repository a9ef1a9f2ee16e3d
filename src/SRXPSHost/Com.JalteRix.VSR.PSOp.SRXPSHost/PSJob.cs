/*
 * Wraps one job's entity context. It reads the single SRXRequest and its SRXParam entities, and
 * turns the request's comma-separated option string into a lowercased list for HasOption.
 * Credential names are resolved lazily through the nested ItemMgr, which is built on the first
 * RetrieveCredential call from the request token and an optional PwdConnect. The run-as
 * credential, the session-option INI and the credential-parameter table are each computed once and
 * then kept in fields. Dispose clears these caches and disposes the ItemMgr. Members that read
 * Task expect the context to hold a request.
 */
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.RestClient.CredStore;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.VSR.Base.ModelData;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using System.Management.Automation.Runspaces;
using System.Security;
using Com.JalteRix.Util.INI;
using Com.JalteRix.Util;

namespace Com.JalteRix.VSR.PSOp.SRXPSHost
{
    /// <summary>Helper wrapper for SRX Entities</summary>
    internal class PSJob : IDisposable
    {
        // documented script options
        public static readonly string debug = "debug";    // write debug           [Enable/Disable/Toggle]
        public static readonly string verbose = "verbose";  // write verbose         [Enable/Disable/Toggle]
        /// <summary>
        /// HasOption lowercases the name it is asked about, so these mixed-case names match the
        /// lowercased option list; for example, HasOption(SRXOutput) looks for "srxoutput".
        /// </summary>
        public static readonly string SRXOutput = "SRXOutput"; // all results to .Result text artifact
        public static readonly string SRXStagedExecution = "SRXStagedExecution"; //execute in INI targets    [Include-ZScan]
        public static readonly string SRXSensitive = "SRXSensitive"; // obscure credential values from output [Disable]
        public static readonly string OutStrings = "OutStrings";    // output script results as strings    [Disable]
        public static readonly string ReportWidthLarge = "ReportWidthLarge"; // Column Width []
        public static readonly string ReportSizeLarge = "ReportSizeLarge"; // MaxResult Size []

        // internal consts
        static char[] PSARRAYSEP = new char[] { ',' };

        // local storage
        private List<string> _options;
        /// <summary>
        /// Built once by GetPSSessionOptionINI and then returned as is, even when it is empty.
        /// </summary>
        private IINI _mypsoptions;
        private PSCredential _mycred;
        /// <summary>
        /// Filled by GetSRXCredsAsPSCredentials on its first call; later calls return this table
        /// without reading the store again.
        /// </summary>
        private Hashtable _cachedCreds;
        /// <summary>
        /// Created on the first RetrieveCredential call, so jobs that never ask for a credential
        /// never open a store.
        /// </summary>
        private ItemMgr _ItemMgr;

        /// <summary>
        /// With a null Task the option list stays empty. Otherwise optOptions "Debug, SRXOutput"
        /// becomes ["debug","srxoutput"], and HasOption("SRXOutput") then returns true.
        /// </summary>
        public PSJob(EntityContext data)
        {
            this.Ctx = data;
            this.Task = _GetRequest(data);
            this.ScriptParameters = data.GetEntities<SRXParam>(false).ToList();
            _options = new List<string>();
            if(Task != null)
                _options.AddRange( ToPSArray(Task.optOptions?.ToLowerInvariant()));
        }

        /// <summary>
        /// Exactly one request is expected; the assert only flags other counts. With none the
        /// result is null, and with several only the first is used.
        /// </summary>
        static SRXRequest _GetRequest(EntityContext reqctx)
        {
            var Request = reqctx.GetEntities<SRXRequest>(false);
            Log.JobO.DbgAssertFormat(Request.Count() == 1, "Unexpected number {0} of SRXRequest entities!", Request.Count());
            var task = Request.FirstOrDefault();
            return task;
        }

        /// <summary>
        /// Zero or one PwdConnect is allowed; null means ItemMgr is built with no password server
        /// and only the local store can answer.
        /// </summary>
        private PwdConnect _GetServer(EntityContext reqctx)
        {
            var PwdConnect = reqctx.GetEntities<PwdConnect>(false);
            Log.JobO.DbgAssertFormat(PwdConnect.Count() <= 1, "Unexpected number {0} of PwdConnect entities!", PwdConnect.Count());
            var prop = PwdConnect.FirstOrDefault();
            return prop;
        }

        public EntityContext Ctx { get; private set; }
        public SRXRequest Task { get; private set; }
        public List<SRXParam> ScriptParameters { get; private set; }

        /// <summary>
        /// Builds a new filtered list on every call, holding only parameters of type ParamCT.
        /// </summary>
        public List<SRXParam> CredParameters { get { return ScriptParameters.Where(p => p.prmType == ParamType.ParamCT).ToList(); } }

        public bool HasOption(string name) { return this._options.Contains(name.ToLowerInvariant()); }

        /// <summary>
        /// Matches names case-insensitively and takes the first hit. A missing name does not return
        /// null: it gets a new bind-type parameter with that name and no value, so callers can read
        /// it without a null check.
        /// </summary>
        public SRXParam GetScriptParameter(string name)
        {
            Log.JobO.DbgAssertFormat(!string.IsNullOrEmpty(name), "Unexpected empty parameter name!");
            var prm = this.ScriptParameters.Find(p => name.Equals(p.prmName, StringComparison.InvariantCultureIgnoreCase));
            if (prm == null)
            {
                Log.JobO.DbgAssertFormat("Unexpected missing script parameter '${0}'", name);
                prm = new SRXParam() { prmName = name, prmType = ParamType.ParamBind };// return an emtpy parameter
            }
            return prm;
        }

        public string[] Profiles
        {
            // An empty pldSRXProfile gives an empty array; otherwise ModelHelper splits the
            // property on commas.
            get { if (string.IsNullOrEmpty(Task.pldSRXProfile)) return new string[] { }; return ModelHelper.GetStrCollProp(Task, SRXRequest.SchemaProperties.pldSRXProfile, ",").ToArray(); }
        }

        /// <summary>
        /// ToPSArray splits on commas and trims each entry; a null or blank property gives an empty
        /// array.
        /// </summary>
        public string[] ImportsArray { get { return ToPSArray(Task.srxSRXImports); } }
        public string[] SnapInsArray { get { return ToPSArray(Task.srxSRXSnapIns); } }

        /// <summary>
        /// Maps each known AuthMethod to the AuthenticationMechanism of the same name; any other
        /// value is logged as an error and falls back to Default.
        /// </summary>
        public static AuthenticationMechanism TranslateAuthMethod(AuthMethod auth)
        {
            AuthenticationMechanism amech = AuthenticationMechanism.Default;
            switch (auth)
            {
                case AuthMethod.UseKerberos: amech = AuthenticationMechanism.Kerberos; break;
                case AuthMethod.Credssp: amech = AuthenticationMechanism.Credssp; break;
                case AuthMethod.ClientDefault: amech = AuthenticationMechanism.Default; break;
                case AuthMethod.Digest: amech = AuthenticationMechanism.Digest; break;
                case AuthMethod.Basic: amech = AuthenticationMechanism.Basic; break;
                case AuthMethod.Negotiate: amech = AuthenticationMechanism.Negotiate; break;
                case AuthMethod.NegotiateWithImplicitCredential: amech = AuthenticationMechanism.NegotiateWithImplicitCredential; break;
                default: Log.JobO.DbgAssertFormat("Invalid AuthMethod value {0}", auth); Log.JobO.ErrorFormat("!!!Error: Invalid AuthMethod value '{0}', using Default.", auth.ToString()); break;
            }
            return amech;
        }

        internal PSCredential PSCredential
        {
            // The error text from GetRunAs is dropped, so a null result here gives no reason.
            get //convenience property (ignore error)
            {
                String error;
                return GetRunAs(out error);
            }
        }

        /// <summary>
        /// A credential is cached only after it is retrieved, so a failed lookup is tried again on
        /// the next call. A target with no SRXRemotingCred returns null with an empty error.
        /// </summary>
        internal PSCredential GetRunAs(out String error)
        {
            error = "";
            if (_mycred == null)
            {
                if (string.IsNullOrEmpty(Task.MyEffectiveTarget.SRXRemotingCred)) return null;
                PSCredential runas = RetrieveCredential(Task.MyEffectiveTarget.SRXRemotingCred, out error);
                if (runas != null)
                {
                    string runasuser = runas.UserName;
                    if(Task.MyEffectiveTarget is TargetO365 && !string.IsNullOrEmpty(runasuser) && runasuser.Contains("\\")) // hack O365/Azure credentials - needs loginname N to UPN
                    {
                        runasuser = StrHelper.GetWinUPN(runasuser);
                        Log.JobO.WarnFormat("Azure/O365: rewrite '{0}' as '{1}'...", runas.UserName, runasuser);
                        runas = new PSCredential(runasuser, runas.Password.Copy());
                    }
                    _mycred = runas;
                }
            }
            return _mycred;
        }
        
        internal Com.JalteRix.Util.INI.IINI GetPSSessionOptionINI()
        {
            if (_mypsoptions != null) return _mypsoptions;
            TargetItem target = Task.MyEffectiveTarget;
            IINI ini = new IINI("", true);
            if (!string.IsNullOrEmpty(target.SessionOptionsINI))
            {
                // The stored text has no section header, so one is added in front of it; its keys
                // are then read under PSSessionOption.
                string inistr = "[PSSessionOption]" + System.Environment.NewLine + target.SessionOptionsINI;
                // A parse failure is logged with only the text length, not its content. The empty
                // INI is still cached and used.
                try { ini.DeserializeFromString(inistr); }
                catch (Exception ex) { Log.JobO.ErrorFormat(ex, "Ignoring invalid SessionOptionsINI entry ({0} chars).", target.SessionOptionsINI.Length); };
            }
            _mypsoptions = ini;
            return ini;
        }

        /// <summary>
        /// Maps each ParamCT parameter name, case-insensitively, to the PSCredential named by its
        /// value. Entries with an empty name or value, or whose credential cannot be loaded, are
        /// skipped. Only load failures are also written to report. Hashtable.Add throws if two
        /// parameter names differ only in case.
        /// </summary>
        internal Hashtable GetSRXCredsAsPSCredentials(IReport report)
        {
            if (_cachedCreds != null)
                return _cachedCreds;

            var retval = new Hashtable(StringComparer.OrdinalIgnoreCase);// SRX credential params
            foreach (var p in this.CredParameters)
            {
                //1. validate/massage the Parameter Name
                if (string.IsNullOrEmpty(p.prmName) || string.IsNullOrEmpty(p.prmValue))
                {
                    Log.JobO.ErrorFormat("Ignoring invalid PSCredential parameter '${0}'='{1}'.", p.prmName, p.prmValue);
                    continue;
                }

                //2. Load the PSCredential instance for the parameter
                String error;
                PSCredential pscred = RetrieveCredential(p.prmValue, out error);
                if (pscred == null)
                {
                    Log.JobO.ErrorFormat("Ignoring PSCredential parameter '${0}'='{1}' - failed to retrieve credential: {2}.", p.prmName, p.prmValue, error);
                    if (report != null) { report.AppendLine("Ignoring PSCredential parameter '${0}'='{1}' - failed to retrieve credential: {2}.", p.prmName, p.prmValue, error); }
                    continue;
                }

                //3. Add the retrieved PScredential to the return value
                retval.Add(p.prmName, pscred);
            }

            // Cached even when some entries were skipped; a report passed on later calls gets no
            // lines.
            _cachedCreds = retval;
            return _cachedCreds;
        }

        // ---- internal helper
        static String[] ToPSArray(string option)
        {
            // Empty entries are kept: "a, b,,c" gives ["a","b","","c"].
            if (string.IsNullOrWhiteSpace(option)) return new string[0];
            var parraystr = option.Split(PSARRAYSEP);
            for (int i = 0; i < parraystr.Length; ++i)
            {
                parraystr[i] = parraystr[i].Trim();
            }
            return parraystr;
        }

        static String Quoted(String value)
        {
            return value;
        }

        //-----------password wrapper Access
        internal PSCredential RetrieveCredential(string name, out String error)
        {
            // A blank name fails at once, without creating the ItemMgr.
            if (string.IsNullOrWhiteSpace(name)) { error = "no Item name."; return null; }

            // The ItemMgr is built once from the request token and the optional PwdConnect, and
            // reused for every later name.
            if (_ItemMgr == null) { var conn = _GetServer(Ctx); _ItemMgr = new ItemMgr(Task, conn); }

            // The store item is disposed when this block exits, including on the success path
            // after the PSCredential has been built from it.
            using (var item = _ItemMgr.GetItem(name, out error))
            {
                var emsg = "";
                // Checks run in order (missing item, empty user name, null password), and the
                // first failure is logged together with the store's own error text.
                if (item == null) { emsg = "missing from Store"; }
                else if (string.IsNullOrEmpty(item.UserName)) { emsg = "has empty UserName"; }
                else if (item.Password == null) { emsg = "with NULL Password"; }
                else
                {
                    return new PSCredential(item.UserName, item.Password);
                }
                Log.JobO.ErrorFormat("FATAL: Item '{0}' {1}! {2}", name, emsg, error);
                return null;
            }
        }

        /// <summary>
        /// Drops the cached run-as credential and INI, empties the option list and credential
        /// table, and disposes the ItemMgr so the next credential lookup would build a new one.
        /// </summary>
        private void _Cleanup()
        {
            if (_mycred != null) { _mycred = null; }
            if (_cachedCreds != null) { _cachedCreds.Clear(); }
            if (_ItemMgr != null) { _ItemMgr.Dispose(); _ItemMgr = null; }
            if (_options != null) { _options.Clear(); }
            if (_mypsoptions != null) { _mypsoptions = null; }
        }

        #region SERVER ItemMgr
        /// <summary>
        /// Holds the local credential store decoded from the request token and, when a PwdConnect
        /// is active, one remote password-server client plus the token item used to sign in to it.
        /// </summary>
        class ItemMgr : IDisposable
        {
            CItem _Token;
            CredManStore _Store;
            ICredSrvStore _Server;

            internal ItemMgr(SRXRequest task, PwdConnect pwd)
            {
                CItemImpl firstitem = new CItemImpl(null);
                // The token is decoded into firstitem, and the store it returns is wrapped in a
                // CredManStore. The decoded store itself is disposed as soon as the wrapper
                // exists.
                using (var ss = TokenStore.DeserializeItem(task.srxToken, firstitem)) { _Store = new CredManStore(ss); } //cache credential item orig DPA PW for token
                // Only an active PwdConnect sets the token's user name and picks a server client
                // by PwdAPI. An unknown API value only hits the debug assert and leaves _Server
                // null.
                if (pwd != null && pwd.Active)
                {
                    firstitem.UserName = pwd.CredUser;
                    _Token = firstitem;
                    switch (pwd.PwdAPI)//key content
                    {
                        case PwdServer.Pleasant: { _Server = new PleasantStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout) { opt_force_comment = true, opt_get_user = true }; break; }
                        case PwdServer.Thycotic: { _Server = new ThycoticStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout); break; }
                        case PwdServer.ThycoticRAW: { _Server = new ThycoticWinStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout) { opt_impersonate = pwd.Opt_Impersonate }; break; }
                        case PwdServer.CyberarkAIM: { _Server = new CyberArkAIMStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout) { opt_impersonate = pwd.Opt_Impersonate, opt_AppID = pwd.Opt_AIMAppID, opt_defaultsafe = pwd.Opt_AIMDefaultSafe, opt_defaultfolder = pwd.Opt_AIMDefaultFolder }; break; }
                        default: { Log.JobO.DbgAssertFormat("FATAL: Can't create Password Server Manager for '{0}'", pwd.PwdAPI); break; }
                    }
                }
                const bool dfltcreate = true; // legacy support always detach connection pwd
                // Without a server client the manager still works, but only for names that the
                // local store can resolve.
                if (_Server != null) _Server.UseConnected(_Token, dfltcreate);
                else Log.JobO.Warn("No PwdConnect instance.");
            }
            
            /// <summary>
            /// The server client is only dereferenced, while the local store and the token item are
            /// disposed.
            /// </summary>
            private void _Cleanup()
            {
                _Server = null;
                if (_Store != null) { _Store.Dispose(); } _Store = null;
                if (_Token != null) { _Token.Dispose(); } _Token = null;
            }

            /// <summary>
            /// Names that SlotStrings flags as credstore names go to the password server, after the
            /// part up to the separator is stripped. Any other name goes to the local store. Every
            /// failure, including a null item, is caught, logged and turned into null with error
            /// set from the exception chain. An empty item is returned with only a warning.
            /// </summary>
            internal CItem GetItem(string name, out String error)
            {
                try
                {
                    CItem item = null;
                    if (SlotStrings.IsCREDSTOREV(name))
                    {
                        if (_Server == null || _Token == null) throw new Exception("No Password Server connection.");
                        Log.JobO.InfoFormat("[{0}] Retrieving '{1}'...", _Server.DisplayName, name);
                        var shortname = StrHelper.RemovePrefix(name, SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
                        item = _Server.GetItem(shortname, out error, _Token, "SRXPSHost");
                    }
                    else
                    {
                        item = _Store.GetItem(name, out error, null, "SRXPSHost");
                    }
                    if (item == null) throw new Exception(error);
                    if (item.IsEmpty()) { Log.JobO.WarnFormat("???Value read from store seems to be empty: {0} = {1}", item.UserName, name); }
                    return item;
                }
                catch (Exception e) { Log.JobO.ErrorFormat(e, "Failed to read '{0}' from store", name); error = ILog.GetInnerExceptionsString(e, "", ""); return null; }
            }

            #region IDisposable Support
            private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

            /// <summary>
            /// disposedValue makes a second Dispose do nothing, so the store and token are disposed
            /// once.
            /// </summary>
            protected virtual void Dispose(bool disposing)
            {
                if (!disposedValue)
                {
                    if (disposing)
                    {
                        _Cleanup();
                    }
                    disposedValue = true;
                }
            }
            public void Dispose() { Dispose(true); }
            #endregion
        }
        #endregion


        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Same one-time guard as ItemMgr; after the first call, later Dispose calls leave the
        /// cleared state as it is.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    _Cleanup();
                }
                disposedValue = true;
            }
        }
        public void Dispose() { Dispose(true); }
        #endregion
    }
}
