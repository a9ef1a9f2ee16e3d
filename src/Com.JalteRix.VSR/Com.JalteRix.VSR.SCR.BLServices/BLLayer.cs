/*
 * Builds "used by" lists for targets, scripts, selections and action contexts. Each overload
 * creates a fresh EntityContext, passes labelled batches of referencing items to
 * Dehydrator.Dehydrate under a guard from Dehydrator.GetGuard, and returns the collected
 * EntityInfo entries. ChangeOwner runs the matching overload and checks every reference against
 * the new owner guard before it sets any owner. The remaining members hand mailbox, tag, job,
 * settings, license and credential-store work to the shared _sys object. They keep the
 * _ImapClient, _endUsers and _licensedUsers state between calls, and the license checks clamp the
 * current license's remaining-user counters to the registry counts.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections;
using System.Threading;
using System.Reflection;
using System.Collections.Generic;
using System.Security;

using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.Crypto;

using VSR_Base_Settings		= Com.JalteRix.VSR.Base.Settings;
using VSR_Base_Services		= Com.JalteRix.VSR.Base.Services;
using VSR_EntityModel_Base	= Com.JalteRix.VSR.Base.ModelData;
using VSR_BE_ResourceMgr	= Com.JalteRix.VSR.BE.ResourceMgr;
using VSR_BE_License		= Com.JalteRix.VSR.BE.License;
using VSR_BE_EMail			= Com.JalteRix.VSR.BE.EMail;

namespace Com.JalteRix.VSR.SCR.BLServices {
    public partial class BLLayer : EntitiesHandlerDelegate, VSR_Base_Services.IBLServices
    {
		#region Dehydrators

        /// <summary>
        /// Collects the items that refer to a target item: containers (for connections only), then
        /// actions, then selection queries, each batch passed to Dehydrate with its own source
        /// label.
        /// </summary>
        public IEnumerable<VSR_EntityModel_Base.EntityInfo> GetUsedBy(VSR_Base_Services.RequestInfo reqInfo, VSR_EntityModel_Base.TargetItem entity)
        {
            // A new context on each call keeps the results of separate calls apart; the same
            // instance is filled by every Dehydrate call below.
            EntityContext dstctx = new EntityContext(VSR_EntityModel_Base.ModelHelper.GetEntityInfoRegistry());
            VSR_Base_Services.RequestInfo guard = Dehydrator.GetGuard(reqInfo, entity);
            // Only a TargetConnection has containers; any other target item skips straight to the
            // action and query batches.
            if (entity is VSR_EntityModel_Base.TargetConnection)
            {
                var ctn = entity as VSR_EntityModel_Base.TargetConnection;
                Dehydrator.Dehydrate(guard, dstctx, ctn.GetMyContainers(), "Target collection");
            }
            Dehydrator.Dehydrate(guard, dstctx, entity.GetMyMNActions(), "Action");
            Dehydrator.Dehydrate(guard, dstctx, entity.GetMySelectionQueries(), "Query");
            return dstctx.GetEntities<VSR_EntityModel_Base.EntityInfo>();
        }

        /// <summary>
        /// One context gathers the references of the script itself and then of each of its
        /// functions, so a single list covers the whole script.
        /// </summary>
        public IEnumerable<VSR_EntityModel_Base.EntityInfo> GetUsedBy(VSR_Base_Services.RequestInfo reqInfo, VSR_EntityModel_Base.ScriptRef entity)
        {
            
            EntityContext dstctx = new EntityContext(VSR_EntityModel_Base.ModelHelper.GetEntityInfoRegistry());
            VSR_Base_Services.RequestInfo guard = Dehydrator.GetGuard(reqInfo, entity);
            
            _GetUsedBy(guard, dstctx, entity);
            foreach (var scriptfun in entity.GetScriptFunctions())
            {
                _GetUsedBy(guard, dstctx, scriptfun);
            }

            return dstctx.GetEntities<VSR_EntityModel_Base.EntityInfo>();
        }


        /// <summary>
        /// Adds the items that reference this script's proxy; a script without a proxy adds
        /// nothing. For a ScriptFunction the labels get a prefix, so a function whose DisplayName
        /// is "Init" yields "Function Init: Action" and "Function Init: Query".
        /// </summary>
        void _GetUsedBy(VSR_Base_Services.RequestInfo guard, EntityContext dstctx, VSR_EntityModel_Base.ScriptRef script)
        {
            var proxy = script.MyScriptProxy;
            if (proxy == null)
                return;
            string prefix = script is VSR_EntityModel_Base.ScriptFunction ? String.Format("Function {0}: ", script.DisplayName) : "";
            Dehydrator.Dehydrate(guard, dstctx, proxy.GetMyActionItems(), prefix + "Action");
            Dehydrator.Dehydrate(guard, dstctx, proxy.GetMyQueryScripteds(), prefix + "Query");
            
            // Only a PSScript gets the library-script lookups, and their labels carry no function
            // prefix.
            if (script is VSR_EntityModel_Base.PSScript)
            {
                Dehydrator.Dehydrate(guard, dstctx, proxy.GetMyProfileActionContextItems(), "Action _LIB_ script");
                // Scans every ActionContextItem in the script's context and keeps those whose
                // profile-proxy ID list contains this proxy's ID, so the cost grows with the size
                // of the context.
                var mmActions = script.GetContext().GetEntities<VSR_EntityModel_Base.ActionContextItem>()
                    .Where(action => IDList.ContainsID(action.IDLIST_MyMMProfileScriptProxies, proxy.ID));
                Dehydrator.Dehydrate(guard, dstctx, mmActions, "Action _LIB_ script");

                // Uses the same ID-list match as the actions above, applied to every QueryScripted
                // in the context.
                var mmQueries = script.GetContext().GetEntities<VSR_EntityModel_Base.QueryScripted>()
                    .Where(query => IDList.ContainsID(query.IDLIST_MyMMProfileScriptProxies, proxy.ID));
                Dehydrator.Dehydrate(guard, dstctx, mmQueries, "Query _LIB_ script");
            }
        }

        /// <summary>
        /// Collects the action behind each parameter query reference of the selection; a
        /// SelectionChoice also adds the action contexts that use it as a choice.
        /// </summary>
        public IEnumerable<VSR_EntityModel_Base.EntityInfo> GetUsedBy(VSR_Base_Services.RequestInfo reqInfo, VSR_EntityModel_Base.ISelection entity)
        {
            EntityContext dstctx = new EntityContext(VSR_EntityModel_Base.ModelHelper.GetEntityInfoRegistry());
            VSR_Base_Services.RequestInfo guard = Dehydrator.GetGuard(reqInfo, entity);
            Dehydrator.Dehydrate(guard, dstctx, entity.GetParamQueryRefs().Select(pqr => pqr.GetMyAction()), "Action parameter");
            if (entity is VSR_EntityModel_Base.SelectionChoice)
            {
                Dehydrator.Dehydrate(guard, dstctx, (entity as VSR_EntityModel_Base.SelectionChoice).GetMyActionContexts(), "Action choice");
            }
            
            return dstctx.GetEntities<VSR_EntityModel_Base.EntityInfo>();
        }

        /// <summary>
        /// Returns an empty list, so an owner change on an action context has no references to
        /// check.
        /// </summary>
        public IEnumerable<VSR_EntityModel_Base.EntityInfo> GetUsedBy(VSR_Base_Services.RequestInfo reqInfo, VSR_EntityModel_Base.ActionContext entity)
        {
            return new List<VSR_EntityModel_Base.EntityInfo>();
        }
		
        #endregion // Dehydrators



        #region Change / Remove Owner

        public void ChangeOwner<EntityType>(VSR_Base_Services.RequestInfo reqInfo, EntityType entity, long newOwnerID) where EntityType : BaseOwnedEntity
        {
            VSR_EntityModel_Base.ScriptRef scriptref = entity as VSR_EntityModel_Base.ScriptRef;
			// Public ownership changes are permitted when _ALLOWCHANGEPUBLIC_ is set, and always
			// for script references.
			var guard = _ChangeOwnerCheck(entity.GetContext(), newOwnerID, _ALLOWCHANGEPUBLIC_ || scriptref != null);
			if (scriptref != null)
			{
				// Script functions take their owner from the parent script, and script references
				// that are not PSScript (module cmdlets) have none, so both cases go to
				// CtrlHelper.ThrowWebAPIError.
				if (scriptref is VSR_EntityModel_Base.ScriptFunction)
					CtrlHelper.ThrowWebAPIError("Error: Set owner at parent script element!");
				else if (!(scriptref is VSR_EntityModel_Base.PSScript))
					CtrlHelper.ThrowWebAPIError("Error: Module cmdlets have no owner.");
			}
			// The type tests run in order and the first match wins; an entity of any other type
			// yields null, which goes to ThrowNotFoundError below.
			var additionalVersions = 
				   entity is VSR_EntityModel_Base.UserCredentials ? GetUsedBy(reqInfo, entity as VSR_EntityModel_Base.UserCredentials).ToList()
				 : entity is VSR_EntityModel_Base.TargetItem ? GetUsedBy(reqInfo, entity as VSR_EntityModel_Base.TargetItem).ToList() 
				 : entity is VSR_EntityModel_Base.ActionContext ? GetUsedBy(reqInfo, entity as VSR_EntityModel_Base.ActionContext).ToList() 
				 : entity is VSR_EntityModel_Base.ISelection ? GetUsedBy(reqInfo, entity as VSR_EntityModel_Base.ISelection).ToList() 
				 : entity is VSR_EntityModel_Base.ScriptRef ? GetUsedBy(reqInfo, entity as VSR_EntityModel_Base.ScriptRef).ToList() 
				 : null;
			if (additionalVersions == null)
				CtrlHelper.ThrowNotFoundError(String.Format("Error: Invalid element type ({0})", entity));

			// Each non-null referencing item must be owned under the new guard; a failing one goes
			// to _ThrowTeamDeniedReference with its source label and name, before any owner has
			// been changed.
			foreach (var eref in additionalVersions)
			{
				if (eref != null && !VSR_EntityModel_Base.ModelHelper.IsOwner(guard, eref))
					_ThrowTeamDeniedReference(eref.SourceHint, eref.DisplayName);
			}
			
			// The owner is set only after all reference checks. For a script, its proxy, each
			// function and each function's proxy get the same owner, so the script's pieces stay
			// consistent.
			VSR_EntityModel_Base.ModelHelper.SetEntityOwner(entity, guard);
			if (scriptref != null)
			{
				VSR_EntityModel_Base.ModelHelper.SetEntityOwner(scriptref.MyScriptProxy, guard);
				foreach (var functions in scriptref.GetScriptFunctions())
				{
					VSR_EntityModel_Base.ModelHelper.SetEntityOwner(functions, guard);
					VSR_EntityModel_Base.ModelHelper.SetEntityOwner(functions.MyScriptProxy, guard);
				}
			}
        }

        #region Mailbox support

        void _StartEmailIn(VSR_BE_ResourceMgr.AppSystem sys, CancellationToken cancelToken)
        {
            // Keeps the listener in _ImapClient, where the stop and dispose steps find it.
            _ImapClient = sys.CreateEmailIn(this, cancelToken);
        }

        void _StoppingEmailIn() // Application shutting down
        {
            // Only asks the client to start closing; the field stays set, so _DisposeEmailIn can
            // still close it later.
            if (_ImapClient != null)
            {
                Log.ASR.Info("Stopping EmailIn Listener...");
                _ImapClient.StartClosing();
            }
        }

        void _DisposeEmailIn()
        {
            // The field is cleared before Close, so a later call sees null and does not close the
            // same client again; the time the close took is logged.
            var saveref = _ImapClient;
            _ImapClient = null;
            if (saveref != null)
            {
                var start = new ASRuntime();
                Log.ASR.Warn("Shutdown: Closing EmailIn Listener...");
                saveref.Close();
                Log.ASR.WarnFormat("EmailListener closed ({0}).", start.Elapsed);
            }
        }

        VSR_EntityModel_Base.EmailInConnect GetEmailInConnector()
        {
            return _sys.GetEmailInConnector();
        }
		#endregion // Mailbox support
		#endregion // Change / Remove Owner

		#region Loading / Saving / Reloading

		public override long SaveChanges(bool forcePrimary = false)
        {
            // Saving is only requested from _sys; the result is 0 whatever gets saved, so callers
            // cannot use it as a change count.
            _sys.RequestSaving();
            return 0;
        }

        public void ReloadScriptLibrary()
        {
            Log.ASR.Info("Business logic triggering script library scan...");
            // The scan is followed by a save request so that its results get persisted.
            _sys.ReloadScriptLibrary();
            SaveChanges();
        }
		#endregion // Reloading

		//  _____              _   
        // |_   _|_ _  __ _ ___| |_ 
        //   | |/ _` |/ _` / __| __|
        //   | | (_| | (_| \__ \ |_ 
        //   |_|\__,_|\__, |___/\__|
        //            |___/ 

        #region TagMgr

        public IEnumerable<VSR_EntityModel_Base.TagItem> UNSYNC_GetActionTagItems(VSR_Base_Services.RequestInfo ReqInfo)
        {
            // The actions are materialised once because they are enumerated twice: for the tab
            // tags and for the consolidation.
            var items = GetCtx().GetEntities<VSR_EntityModel_Base.ActionContextItem>().ToList();
            var compTabs = _ComputeTabTags(items);
            return VSR_EntityModel_Base.ModelHelper.GetConsolidatedTags(items, GetCtx(), VSR_EntityModel_Base.ModelHelper.EntitySorter.WinTreeView, compTabs).ToList();
        }

        public IEnumerable<VSR_EntityModel_Base.TagItem> UNSYNC_GetTagItems<EntityType>() where EntityType : BaseEntity, VSR_EntityModel_Base.IIDListTags
        {
            // Same consolidation for any tag-bearing entity type, without computed tab tags.
            return VSR_EntityModel_Base.ModelHelper.GetConsolidatedTags(GetCtx().GetEntities<EntityType>(), GetCtx(), VSR_EntityModel_Base.ModelHelper.EntitySorter.WinTreeView);
        }

        /// <summary>Compute actor tabs.</summary>
        IEnumerable<VSR_EntityModel_Base.TagItem> _ComputeTabTags(IEnumerable<VSR_EntityModel_Base.ActionContextItem> items)
        {
            // Each action's tab ID list is reduced to valid tags and offered to the SparseArray
            // through TryAdd; its Values become the tab tags passed to the consolidation.
            var cachedictionary = new SparseArray<VSR_EntityModel_Base.TagItem>(null, true);
            foreach (var action in items)
            {
                var valid = VSR_EntityModel_Base.ModelHelper.ToValidTags(action.IDLIST_Tabs, GetCtx());
                cachedictionary.TryAdd(valid);
            }
            return cachedictionary.Values.ToList();
        }

        public IEnumerable<VSR_EntityModel_Base.TagItem> UNSYNC_GrantTagItems(IEnumerable<string> tagnames)
        {
            return _sys.SystemTagHelper.GrantTagItems(tagnames);
        }

        public string UNSYNC_GrantTagNames(string LIST_tagNames)
        {
            // Grants tags from a serialized name list and returns their IDs serialized back into
            // one string.
            return IDList.ToSerializedIDs(_sys.SystemTagHelper.GrantTagItems(LIST_tagNames));
        }

        public bool UNSYNC_ChangeTagName(VSR_EntityModel_Base.TagItem tag, string newName)
        {
            return _sys.SystemTagHelper.ChangeTagName(tag, newName);
        }

        public bool UNSYNC_DeleteTagItem(VSR_EntityModel_Base.TagItem tag)
        {
            return _sys.SystemTagHelper.DeleteTagItem(tag);
        }


        #endregion // TagMgr

		#region Job Handling

        public bool GetJobControlDetails(VSR_EntityModel_Base.JobControl jc)
        {
            // Without a report manager the details cannot be filled, and false is returned.
            if (_sys.ReportMgr == null)
                return false;
            return _sys.ReportMgr.FillEntryDetails(jc);
		}
		
        public bool ClearJobControlDetails(VSR_EntityModel_Base.JobControl jc)
        {
            // Without a report manager nothing is cleaned, and false is returned.
            if (_sys.ReportMgr == null)
                return false;
            return _sys.ReportMgr.CleanEntryDetails(jc);
		}
		#endregion

        #region Management by exception hooks

        public bool ChangeGlobalSettings(VSR_EntityModel_Base.GlobalSettings settings, VSR_EntityModel_Base.GlobalSettings changes)
        {
            // Each support field is copied, trimmed, only when it differs ignoring case, so a
            // change of case alone is not applied. These fields need non-null values in both
            // objects. The result is always true.
            if (!settings.SupportMailAddress.Equals(changes.SupportMailAddress, StringComparison.InvariantCultureIgnoreCase))
                settings.SupportMailAddress = changes.SupportMailAddress.Trim();
            if (!settings.SupportPhoneNumber.Equals(changes.SupportPhoneNumber, StringComparison.InvariantCultureIgnoreCase))
                settings.SupportPhoneNumber = changes.SupportPhoneNumber.Trim();
            if (!settings.SupportWebAddress.Equals(changes.SupportWebAddress, StringComparison.InvariantCultureIgnoreCase))
                settings.SupportWebAddress = changes.SupportWebAddress.Trim();
            return true;
        }

        public string GetInternetProxy()
        {
            // Callers get an empty string, not null, when no proxy is configured.
            string proxy = _sys.AppEnvCfg.GetInternetProxy();
            if (proxy != null)
                return proxy;
            return "";
        }

        #endregion // Management by exception hooks

		#region ScriptRunner Settings

        List<string> _GetEndUsers() { return _endUsers.Items; }
        List<string> _GetLicUsers() { return _licensedUsers.Items; }

        /// <summary>
        /// User lists are joined with ';', UTF-8 encoded and Base64 encoded: ["a","b"] becomes
        /// "a;b", then "YTti". An empty list leaves Data unset. CMD_WIPECREDS does nothing here,
        /// and unknown commands are logged and return an empty result.
        /// </summary>
        public VSR_EntityModel_Base.RawData SettingsControl(VSR_Base_Services.RequestInfo reqInfo, string Command, int Number, string Data)
        {
            var result = new VSR_EntityModel_Base.RawData();
            switch (Command)
            {
                case CMD_GETENDUSERS:
                    {
                        var ulist = _GetEndUsers();
                        if (ulist.Count > 0)
                        {
                            string helper = string.Join(";", ulist);
                            result.Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(helper));
                        }
                        break;
                    }
                case CMD_GETLICUSERS:
                    {
                        var ulist = _GetLicUsers();
                        if (ulist.Count > 0)
                        {
                            string helper = string.Join(";", ulist);
                            result.Data = Convert.ToBase64String(Encoding.UTF8.GetBytes(helper));
                        }
                        break;
                    }
                case CMD_WIPECREDS: break;
                default: Log.ASR.WarnFormat("Ignoring ScriptRunnerSettings command '{0}'.", Command); break;
            }
            return result;
        }

		#endregion // ScriptRunnerCtrl Settings


		#region License

        VSR_EntityModel_Base.LicInfo _ReadLicense(ASRuntime start, string op)
        {
            string error = String.Empty;
            // A null license means the read failed: the reader's error text is logged with the
            // elapsed time and thrown as a plain Exception. The op text appears only in the debug
            // log.
            var licinfo = VSR_BE_License.LicenseOperations.ReadLicense(_sys.SystemEntityContext, out error);
            if (licinfo == null)
            {
                Log.ASR.ErrorFormat("Error reading license ({0}): {1}", start.Elapsed, error);
                throw new Exception(error);
            }
            Log.ASR.DebugFormat("License {0} ({1})", op, start.Elapsed);
            return licinfo;
        }
        /// <summary>Validate the current license file.</summary>
        public VSR_EntityModel_Base.LicInfo ValidateLicense()
        {
            var start = new ASRuntime();
            // Any read failure propagates to the caller before the connector lookup runs; the
            // connector's result is discarded.
            var licinfo = _ReadLicense(start, "validated"); // throws
            GetEmailInConnector();
            return licinfo;
        }

        public VSR_EntityModel_Base.LicInfo RegisterDemoVersion(VSR_Base_Services.RequestInfo reqInfo, VSR_EntityModel_Base.LicInfo licDummy)
        {
            return _sys.RegisterDemoVersion(reqInfo, licDummy);
        }

        /// <summary>Check for a user being on the list of end users</summary>
        public bool CheckEndUserLicense(string user, out string error)
        {
            // The assertion's result is not checked here, so a blank name still goes on to the
            // registry check.
            Log.ASR.DbgAssertFormat(!String.IsNullOrWhiteSpace(user), "Invalid enduser name in license check");
            var registered = _endUsers.CheckRegistry(user);
            error = String.Empty;
            if (registered)
            {
                // Clamps the remaining count to the maximum minus the registered users. With a
                // maximum of 10 and 7 registered, a remaining count of 5 becomes 3, while 2 stays
                // 2. This branch reads the license without a null check.
                var license = _sys.GetCurrentLicense();
                int lic = license.EndUserRemaining;
                int ureg = _endUsers.GetRegisteredCount();
                int max = _endUsers.GetMaximumCount() - ureg;
                if (lic > max) 
                    license.EndUserRemaining = max;
            }
            else
            {
                // On rejection the event logger gets a null license, the maximum end-user count
                // and the error text.
                var max = _endUsers.GetMaximumCount();
                error = String.Format("Self-service license: {0}", VSR_Base_Settings.AppStrings.OutOfUserLicenses);
                Log.ASR.WarnFormat("Rejecting unlicensed user '{0}'. Reason: {1}", user, error);
                if (_sys.EventLogger != null)
                {
                    _sys.EventLogger.EUserNotLicensed(null, user, max, error);
                }
            }
            return registered;
        }

        /// <summary>Check for a user being on the list of licensed executors</summary>
        public bool CheckUserLicense(string user, out string error)
        {
            // An empty name falls back to the process identity, and the name is normalized before
            // any check; the log notes when normalization changed it.
            if (String.IsNullOrEmpty(user))
                user = _sys.BEUserName; // Identity this process is running under
            string niceUser = VSR_BE_License.LicenseOperations.ToNormalized(user);
            if (!String.Equals(user, niceUser, StringComparison.Ordinal))
            {
                Log.ASR.WarnFormat("Normalizing user '{0}' -> '{1}'", user, niceUser);
            }
            // Unlike the end-user check, an empty normalized name is rejected with an error when
            // the assertion fails.
            if (!Log.ASR.DbgAssertFormat(!String.IsNullOrWhiteSpace(niceUser), "Empty user name in license check"))
            {
                error = "Invalid empty user name";
                return false;
            }
            // Registration is checked under the normalized name, so differently written forms of
            // one name map to the same entry.
            var registered = _licensedUsers.CheckRegistry(niceUser);
            if (registered)
            {
                error = String.Empty;
                var license = _sys.GetCurrentLicense();
                int lic = license.UsersRemaining;
                int ureg = _licensedUsers.GetRegisteredCount();
                // Same clamp as for end users, applied to UsersRemaining with the licensed-user
                // counts.
                int max = _licensedUsers.GetMaximumCount() - ureg;
                if (lic > max) 
                    license.UsersRemaining = max;
            }
            else
            {
                // A non-empty license comment replaces the default error text, and the reported
                // maximum is the license's UserLimit, or 0 when there is no current license.
                error = VSR_Base_Settings.AppStrings.OutOfUserLicenses;
                int max = 0;
                var license = _sys.GetCurrentLicense();
                if (license != null)
                {
                    if (!String.IsNullOrEmpty(license.Comment))
                        error = license.Comment;
                    var lic = license.UsersRemaining;
                    max = license.UserLimit;
                }
                Log.ASR.WarnFormat("{0} User License: Rejecting unlicensed user '{1}'. Reason: {2}", max, niceUser, error);
                if (_sys.EventLogger != null)
                {
                    _sys.EventLogger.EUserNotLicensed(license, niceUser, max, error);
                }
            }
            return registered;
        }

		#endregion // License
		
		#region Credential Store

        public bool UpdateInCredsStore(VSR_EntityModel_Base.UserCredentials update, VSR_EntityModel_Base.UserCredentials originalEntity)
        {
            // A domain is merged into the username and then cleared, so the stored name carries
            // the whole logon form.
            if (!String.IsNullOrEmpty(update.Domain))
                update.Username = StrHelper.GetWinLogonName(update.Username, update.Domain);
            update.Domain = "";
            // The password is moved into a SecureString and then cleared from the entity.
            SecureString rawpass = DPUtils.StringToSecureString(update.RT_Password);
            update.RT_Password = "";
            string error;
            // The store item is written under the original entity's key and disposed after use. On
            // success the update takes the item's target name as its key, every selection of the
            // original is notified, and true is returned.
            using (var item = _sys.SetItem(originalEntity.CredManKey, update.Username, rawpass, out error))
            {
                if (String.IsNullOrEmpty(error))
                {
                    update.CredManKey = item.TargetName;
                    foreach (var query in originalEntity.GetMySelections())
                    {
                        _sys.NotifyQueryChanged(query, item);
                    }
                    return true;
                }
            }
            // Any error text leads here: the failure is logged with the original entity and its
            // key, and false is returned.
            Log.ASR.ErrorFormat("[{0}] Error OData UserCredentials.Update ({1}): {2}", originalEntity.ToStringD(), originalEntity.CredManKey, error);
            return false;
        }
        #endregion // Credential Store
	}
}
