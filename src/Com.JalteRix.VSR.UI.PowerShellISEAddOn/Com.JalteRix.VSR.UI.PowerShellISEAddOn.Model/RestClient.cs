/*
 * Talks to an OData v4 backend and writes what comes back into a shared IScriptDataMgr<PSScript>
 * cache. Public methods build action parameters or entity paths and hand them to private helpers.
 * The helpers post or get, then merge the results into the cache or pass them to a callback that
 * replaces a collection. Each call reports its outcome as a string: empty on success, otherwise
 * the server error or exception message. Submitting or uploading an existing script reads the
 * bytes from the cache's Content, so that content must be fetched or placed there first.
 * GetTeamsAsync depends on GetAppStatsAsync having set the user's role and owner IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Com.JalteRix.VSR.UI.ClientModel;
using Com.JalteRix.Util.RestClient;
using System.Net.Http;
using System.Net.Http.Headers;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.Model
{
    public class RestClient
    {
        /// <summary>
        /// Shared with the caller, who sees every result this class stores.
        /// </summary>
        private IScriptDataMgr<PSScript> _dataManager;
        #region OData Methods

        private async Task<string> PostODataSetPsScriptContentAsync(long id, ClientModel._ODataActions.PSScript.SetScriptContentParams param)
        {
            // Placeholders are out of order on purpose: {0} is the class, {2} the id, {1} the
            // action. For id 42 the path becomes "<class>(42)/<SetScriptContent>", appended to the
            // backend URI.
            var uri = _backendUri + string.Format("{0}({2})/{1}", ClientModel.PSScript.Schema.ClassName, ClientModel._ODataActions.PSScript.SetScriptContent, id);
            try
            {
                var result = await SimpleRestClient.PostRESTTypeAsync<SimpleRestClient.ODataWrapperV4<List<PSScript>>, ClientModel._ODataActions.PSScript.SetScriptContentParams>(_backendUri, uri, param);
                // An error response returns its message without touching the cache.
                if (result.IsError == true)
                {
                    return result.errormsg;
                }
                else
                {
                    // Only the first returned script is merged. Updating an existing key, instead
                    // of always calling Add, avoids the ArgumentException that Add throws on a
                    // duplicate key.
                    if (result.result.Value != null && result.result.Value.Count > 0)
                    {
                        if (_dataManager.Values.ContainsKey(result.result.Value[0].ID))
                            _dataManager.Values[result.result.Value[0].ID] = result.result.Value[0];
                        else
                            _dataManager.Values.Add(result.result.Value[0].ID, result.result.Value[0]);
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            // Success is also reported when the response carried no script.
            return string.Empty;
        }

        private async Task<string> PostODataGetPsScriptContentAsync(long id, ClientModel._ODataActions.PSScript.GetScriptContentParams param)
        {
            var uri = _backendUri + string.Format("{0}({2})/{1}", ClientModel.PSScript.Schema.ClassName, ClientModel._ODataActions.PSScript.GetScriptContent, id);
            try
            {
                var result = await SimpleRestClient.PostRESTTypeAsync<SimpleRestClient.ODataWrapperV4<List<ScriptContent>>, ClientModel._ODataActions.PSScript.GetScriptContentParams>(_backendUri, uri, param);
                if (result.IsError == true)
                {
                    return result.errormsg;
                }
                else
                {
                    if (result.result.Value != null && result.result.Value.Count > 0)
                    {
                        // Bytes are stored under the requested id rather than an id from the
                        // response. GetData decodes Base64 and throws FormatException on bad text;
                        // the catch below turns that into a message.
                        if (_dataManager.Content.ContainsKey(id))
                            _dataManager.Content[id] = result.result.Value[0].GetData();
                        else
                            _dataManager.Content.Add(id, result.result.Value[0].GetData());
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        private async Task<string> PostODataCreateScriptAsync(ClientModel._ODataActions.PSScript.CreateScriptParams param)
        {
            // No id appears in this path because the script does not exist yet, so it reads
            // "<class>/<CreateScript>".
            var uri = _backendUri + ClientModel.PSScript.Schema.ClassName + '/' + ClientModel._ODataActions.PSScript.CreateScript;
            try
            {
                var result = await SimpleRestClient.PostRESTTypeAsync<SimpleRestClient.ODataWrapperV4<List<PSScript>>, ClientModel._ODataActions.PSScript.CreateScriptParams>(_backendUri, uri, param);
                if (result.IsError == true)
                {
                    return result.errormsg;
                }
                else
                {
                    // Each created script is merged and its ID appended to LastUploads. Nothing
                    // here clears LastUploads, so it grows across calls.
                    foreach (var script in result.result.Value)
                    {
                        if (_dataManager.Values.ContainsKey(script.ID))
                            _dataManager.Values[script.ID] = script;
                        else
                            _dataManager.Values.Add(script.ID, script);

                        _dataManager.LastUploads.Add(script.ID);
                    }
                }
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        #endregion

        #region Data Getter Methods

        /// <summary>
        /// Generic GET of an entity set. The callback decides how to store the list, and exceptions
        /// it throws are caught and returned like request errors.
        /// </summary>
        private async Task<string> PostODataGetAsync<T>(string item, Action<List<T>> callback) where T : BaseEntity
        {
            try
            {
                var result = await SimpleRestClient.GetRESTTypeAsync<SimpleRestClient.ODataWrapperV4<List<T>>>(_backendUri, item);
                if (result.IsError == true)
                {
                    return result.errormsg;
                }
                callback(result.result.Value);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        private async Task<string> PostODataGetByIDAsync<T>(string item, long id, Action<T> callback) where T : BaseEntity
        {
            try
            {
                // The id goes in parentheses after the entity path, so path X and id 7 give
                // "X(7)".
                string uri = string.Format(item + "({0})", id);
                var result = await SimpleRestClient.GetRESTTypeAsync<T>(_backendUri, uri);
                if (result.IsError == true)
                {
                    return result.errormsg;
                }

                // A null body without an error flag is reported together with the raw response
                // json for diagnosis.
                if (result.result == null)
                {
                    return string.Format("Request {0} failed.\r\nResponse message:\r\n{1}", uri, result.json);
                }

                callback(result.result);
            }
            catch (Exception ex)
            {
                return ex.Message;
            }

            return string.Empty;
        }

        public async Task<string> GetAppStatsAsync()
        {
            return await PostODataGetAsync<AppStats>(AppStats.Schema.ClassName, SetCurrentUser);
        }

        /// <summary>
        /// Each item overwrites the user fields, so with several items the last one wins. With an
        /// empty list the previous values remain. The comma-separated owner list drops empty and
        /// non-numeric entries: "3,,x,12" gives [3, 12].
        /// </summary>
        void SetCurrentUser(List<AppStats> items)
        {
            char[] delimiterChars = { ',' };
            foreach (var item in items)
            {
                _dataManager.CurrentUser = item.RT_DynCurrentUser;
                _dataManager.CurrentUserRoleID = item.RT_DynCurrentUserRoleID;
                _dataManager.CurrentUserAccounts = item.RT_DynCurrentUserAccounts;
                _dataManager.CurrentUserOwnerIDs = new List<long>();
                // A null list string becomes an empty array, so CurrentUserOwnerIDs ends up as an
                // empty list, not null.
                var split = item.RT_IDLIST_DynCurrentUserOwnerIDs?.Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries) ?? new string[0];
                foreach (var s in split)
                {
                    long l;
                    if (long.TryParse(s, out l))
                        _dataManager.CurrentUserOwnerIDs.Add(l);
                }
            }
        }

        public async Task<string> GetTagItemsAsync()
        {
            return await PostODataGetAsync<TagItem>(TagItem.Schema.ClassName, SetTagItems);
        }

        /// <summary>
        /// The list is cleared and refilled in place, so anyone holding a reference to it sees the
        /// new items.
        /// </summary>
        private void SetTagItems(List<TagItem> items)
        {
            _dataManager.TagItems.Clear();
            foreach (var item in items)
            {
                _dataManager.TagItems.Add(item);
            }
        }

        public async Task<string> GetPsScriptsAsync()
        {
            return await PostODataGetAsync<PSScript>(PSScript.Schema.ClassName, SetPsScripts);
        }

        /// <summary>
        /// Values is rebuilt from scratch. A duplicate ID in the response makes Add throw; the
        /// helper catches this and returns the message, leaving Values partly filled.
        /// </summary>
        void SetPsScripts(List<PSScript> items)
        {
            _dataManager.Values.Clear();
            foreach (var item in items)
            {
                _dataManager.Values.Add(item.ID, item);
            }
        }

        /// <summary>
        /// Sends the cached bytes with a check-in comment and Unlock true. If Content has no entry
        /// for id, KeyNotFoundException is thrown before the helper's try, so the returned task
        /// faults instead of returning a message.
        /// </summary>
        public async Task<string> SubmitPsScriptAsync(long id, string comment)
        {
            var param = new ClientModel._ODataActions.PSScript.SetScriptContentParams()
            {
                CIComment = comment,
                Unlock = true,
                ContentBase64 = Convert.ToBase64String(_dataManager.Content[id])
            };
            return await PostODataSetPsScriptContentAsync(id, param);
        }

        /// <summary>
        /// Saves the cached bytes but keeps the lock (Unlock false) and sends no comment. The same
        /// Content precondition applies as for submitting.
        /// </summary>
        public async Task<string> UploadPSScriptAsync(long id)
        {
            var param = new ClientModel._ODataActions.PSScript.SetScriptContentParams()
            {
                Unlock = false,
                ContentBase64 = Convert.ToBase64String(_dataManager.Content[id])
            };
            return await PostODataSetPsScriptContentAsync(id, param);
        }

        /// <summary>
        /// Fetches the content with Lock true; the bytes land in Content[id].
        /// </summary>
        public async Task<string> CheckOutPsScriptAsync(long id)
        {
            var param = new ClientModel._ODataActions.PSScript.GetScriptContentParams()
            {
                Lock = true
            };
            return await PostODataGetPsScriptContentAsync(id, param);
        }

        /// <summary>
        /// Releases the lock with empty ContentBase64 and never reads the cache, so it works for
        /// scripts whose content was never fetched.
        /// </summary>
        public async Task<string> UnlockPsScriptAsync(long id)
        {
            var param = new ClientModel._ODataActions.PSScript.SetScriptContentParams()
            {
                Unlock = true,
                ContentBase64 = ""
            };
            return await PostODataSetPsScriptContentAsync(id, param);
        }

        public async Task<string> GetPsScriptAsync(long id)
        {
            // Fetches one script by ID and merges it into Values, adding it or replacing any
            // existing entry.
            return await PostODataGetByIDAsync<PSScript>(PSScript.Schema.ClassName, id, SetPsScript);
        }

        void SetPsScript(PSScript script)
        {
            if (_dataManager.Values.ContainsKey(script.ID))
                _dataManager.Values[script.ID] = script;
            else
                _dataManager.Values.Add(script.ID, script);
        }

        public async Task<string> GetPsScriptContentAsync(long id)
        {
            // Same request as a check-out, but with Lock false, so only the cached bytes are
            // refreshed.
            var param = new ClientModel._ODataActions.PSScript.GetScriptContentParams()
            {
                Lock = false
            };
            return await PostODataGetPsScriptContentAsync(id, param);
        }

        /// <summary>
        /// Creates a new script from raw bytes. A null data array makes Convert.ToBase64String
        /// throw outside the helper's try.
        /// </summary>
        public async Task<string> UploadPSScriptAsync(string name, byte[] data, string tags, long ownerID)
        {
            var param = new ClientModel._ODataActions.PSScript.CreateScriptParams()
            {
                Name = name,
                OwnerID = ownerID,
                RT_Tags = tags,
                ContentBase64 = Convert.ToBase64String(data)
            };
            return await PostODataCreateScriptAsync(param);
        }

        public async Task<string> GetTeamsAsync()
        {
            return await PostODataGetAsync<RoleAssignment>(RoleAssignment.Schema.ClassName, SetTeams);
        }

        /// <summary>
        /// Keeps only entries with the team role. Admins get every team; others only teams whose ID
        /// is in CurrentUserOwnerIDs. For a non-admin with owner IDs [5], teams 5 and 9 give just
        /// team 5.
        /// </summary>
        private void SetTeams(List<RoleAssignment> items)
        {
            _dataManager.AdminTeams.Clear();
            var isAdmin = _dataManager.CurrentUserRoleID == _WellknownIDs.AdminRoleID;
            foreach (var item in items)
            {
                if (item.Role_ID == _WellknownIDs.TeamRoleID)
                {
                    if (isAdmin == true || _dataManager.CurrentUserOwnerIDs.Contains(item.ID))
                    {
                        _dataManager.AdminTeams.Add(item);
                    }
                }
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Action posts join this to the path by plain concatenation, so it needs its own trailing
        /// separator.
        /// </summary>
        private String _backendUri { get; set; }
        #endregion

        #region Constructor

        public RestClient(string backendUri, IScriptDataMgr<PSScript> dataMgr)
        {
            _backendUri = backendUri;
            _dataManager = dataMgr;
        }

        #endregion
    }

    /// <summary>
    /// Base64 payload of a content response. GetData throws FormatException on invalid text.
    /// </summary>
    public class ScriptContent
    {
        public string Data { get; set; }

        public byte[] GetData()
        {
            return Convert.FromBase64String(Data);
        }
    }
}
