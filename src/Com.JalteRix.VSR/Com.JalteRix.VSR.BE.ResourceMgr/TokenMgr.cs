using System;
using Com.JalteRix.Shared.CredStore;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.RestClient.CredStore;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.ResourceMgr {

    /// <summary>
    /// The password server of the Password Server Connector: gets the access token that jobs hand to SRXPSHost
    /// (srxToken), and the Run-As accounts kept on the server (keys ASRV:...).
    /// </summary>
    public class TokenMgr : ITokenMgr {

        /// <summary>
        /// All store calls go through _Lock, so one TokenMgr sends at most one Connect or GetItem
        /// at a time.
        /// </summary>
        private readonly ICredSrvStore _Store;
        private readonly object _Lock = new object();

        public TokenMgr(PwdConnect pwd) {
            // An unknown PwdAPI throws, so a constructed TokenMgr always has a store.
            switch (pwd.PwdAPI) {
                case PwdServer.Pleasant: _Store = new PleasantStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout) { opt_force_comment = true, opt_get_user = true }; break;
                case PwdServer.Thycotic: _Store = new ThycoticStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout); break;
                case PwdServer.ThycoticRAW: _Store = new ThycoticWinStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout) { opt_impersonate = pwd.Opt_Impersonate }; break;
                case PwdServer.CyberarkAIM: _Store = new CyberArkAIMStore(pwd.HostURI, pwd.WebInstance, pwd.Timeout) { opt_impersonate = pwd.Opt_Impersonate, opt_AppID = pwd.Opt_AIMAppID, opt_defaultsafe = pwd.Opt_AIMDefaultSafe, opt_defaultfolder = pwd.Opt_AIMDefaultFolder }; break;
                default: throw new ArgumentException(string.Format("No password server API for '{0}'.", pwd.PwdAPI));
            }
            Log.ASR.InfoFormat("Password Server Connector: {0} ({1}).", _Store.DisplayName, _Store.BaseUri);
        }

        public IPwdStore Server { get { return _Store; } }

        public string DisplayName { get { return _Store.DisplayName; } }

        public string BaseUri { get { return _Store.BaseUri; } }

        /// <summary>Signs the connector's account (item) in at the server; its token, or null and why not.</summary>
        public CItem GetToken(CItem item, out string error) {
            // A null item is answered with an error, without calling the store.
            if (item == null) {
                error = "No Password Server account.";
                return null;
            }
            lock (_Lock)
                return _Store.Connect(item, out error);
        }

        /// <summary>The account kept on the server under the credential's key, read with the token (access).</summary>
        public CItem GetItem(UserCredentials cred, out string error, CItem access, string usage = "") {
            // The server item ID is the credential key with the credential-store separator prefix
            // removed.
            string id = StrHelper.RemovePrefix(cred.CredManKey, SlotStrings.PRAEFIX_CREDSTORE_SEPARATOR);
            lock (_Lock)
                return _Store.GetItem(id, out error, access, usage);
        }
    }
}
