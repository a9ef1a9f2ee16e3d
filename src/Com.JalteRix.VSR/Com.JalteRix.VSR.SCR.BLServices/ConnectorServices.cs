/*
 * Implements the business operations behind several web API calls: creating user credentials,
 * checking scripts out and in through a staging manager, creating, running and validating
 * selections, and creating web service connectors. Shared state comes from _sys (settings,
 * credential store, StageMgr, query notifications) and the entity context from GetCtx() or
 * _sys.SystemEntityContext. The script methods depend on order: GetScriptContent with checkout
 * locks and stages a script, SetScriptContent writes staged or final content, and check-in
 * archives, unlocks and drops the staged copy. Rejections are raised through the CtrlHelper.Throw*
 * helpers, while a credential-store failure in Create returns null instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.BE.ResourceMgr;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;

namespace Com.JalteRix.VSR.SCR.BLServices
{
   public partial class BLLayer : EntitiesHandlerDelegate, IBLServices
   {

      #region UserCredentials

      /// <summary>
      /// Picks the storage mode from credMgrKey. With no key, the password is handed to
      /// _sys.SetItem and the returned item's TargetName becomes the key (ConfigEncrypted). With a
      /// key, that existing Credential Manager entry is referenced and no password is stored. Every
      /// path overwrites the initial SandboxEncrypted value.
      /// </summary>
      public UserCredentials Create(RequestInfo reqInfo, string displayName, long ownerID, string userName, string domain, string credMgrKey, string password, string tagIds)
      {
         RoleAssignment myowner = _CreationOwnerCheck(reqInfo.Roles, ownerID, false);
         if (String.IsNullOrWhiteSpace(displayName))
         {  // WebAPI doesn't check (even though implied by Data Spec: null==false)
            CtrlHelper.ThrowWebAPIError("Error: DisplayName missing");
         }
         if (!String.IsNullOrEmpty(domain))
         {
            // The domain is merged into userName here, which is why Domain is stored as an empty
            // string further down.
            userName = StrHelper.GetWinLogonName(userName, domain);
         }
         PwdSource storemode = PwdSource.SandboxEncrypted;
         if (String.IsNullOrEmpty(credMgrKey))
         {
            storemode = PwdSource.ConfigEncrypted;
            if (String.IsNullOrWhiteSpace(userName))
            {  // WebAPI doesn't check (even though implied by Data Spec: null==false)
               CtrlHelper.ThrowWebAPIError("Error: Username missing");
            }
            // The password moves into a SecureString, and the local string is blanked so only the
            // SecureString goes on to SetItem.
            SecureString pwd = password.StringToSecureString();
            password = "";

            string creationerror;
            // The item is disposed at the end of the using block, so only its TargetName outlives
            // it.
            using (var item = _sys.SetItem("", userName, pwd, out creationerror))
            {
               if (item != null)
                  credMgrKey = item.TargetName;
            }
            // Either an error text or a missing key aborts the call: the failure is logged and
            // null is returned before any UserCredentials entity is created.
            if (!String.IsNullOrEmpty(creationerror) || String.IsNullOrEmpty(credMgrKey))
            {
               Log.ASR.ErrorFormat("OData UserCredentials.Create error ({0}): {1}", displayName, creationerror);
               return null;
            }
         }
         else
         {
            storemode = PwdSource.CredentialManager;
            // The debug assertion logs only the password length, never its value.
            Log.OData.DbgAssertFormat(String.IsNullOrEmpty(password), "Unexpected UserCredential Create with CredManKey AND password??? [{0} = {1}, CredManKey='{2}', Password({3})]", displayName, userName, credMgrKey, (password ?? "").Length);
         }
         Log.ASR.InfoFormat("OData UserCredentials.Create '{0}': {1}='{2}' ", credMgrKey, displayName, userName);

         UserCredentials cred = GetCtx().CreatePrivateEntity<UserCredentials>();
         cred.SetMyOwner(myowner);
         cred.DisplayName = displayName;
         cred.Username = userName;
         cred.Domain = "";
         cred.StoreMode = storemode;
         cred.CredManKey = credMgrKey;
         cred.IDLIST_Tags = tagIds;
         cred.Owner = reqInfo.Owner;
         cred.Publish(null, throwOnError: false);
         return cred;
      }

      /// Deletes the given UserCredentials item from CredentialStore and returns true if successful. False and no exception otherwise
      public Boolean DeleteInCredsStore(UserCredentials entity)
      {
         // DeleteItem reports failure as a non-empty string; null or empty counts as success, and
         // the return value mirrors that.
         string error = _sys.DeleteItem(entity.CredManKey);
         if (!String.IsNullOrEmpty(error))
            Log.ASR.ErrorFormat("[{0}] UserCredentials.Delete failed ({1}): {2}", entity.ToStringD(), entity.CredManKey, error);

         return String.IsNullOrEmpty(error);
      }

      #endregion

      #region Script

      /// Change tags of script. Used by ScriptProxy/ScriptEditController, which needs to verify checkout status!
      public Boolean ChangeScriptTags(ScriptRef script, string IDLIST_TagIDs)
      {
         // Only a PSScript carries lock state, so other ScriptRef kinds skip the checkout check
         // and go straight to the tag update.
         var proxyscript = script as PSScript;
         if (proxyscript != null)
         {
            if (proxyscript.RT_Locked)
            {
               string s = String.Format("Script checked-out by '{0}'.", proxyscript.RT_LockOwner);
               CtrlHelper.ThrowForbiddenError(s, s);
            }
         }
         // Tags are validated against the context first and then compared with normalize: true, so
         // true is returned only when a differing list was actually stored.
         IDLIST_TagIDs = ModelHelper.ValidateTagIDs(IDLIST_TagIDs, GetCtx());
         if (!IDList.AreEqual(script.IDLIST_Tags, IDLIST_TagIDs, normalize: true))
         {
            Log.ASR.InfoFormat("Going to update {0}: Tags {1} -> {2} (ScriptProxy!)...", script, script.IDLIST_Tags, IDLIST_TagIDs);
            ModelHelper.StoreTagIDs(script, IDLIST_TagIDs);
            return true;
         }
         return false;
      }

      private static bool _HasDEVTag(ScriptRef script)
      {
         // True when the script's tag list contains the well-known DEV tag ID; the ISE-mode rules
         // below depend on this.
         return script.IDLIST_Tags.ContainsID((long)WellKnownIDs.ID_TAG_DEV);
      }


      /// <summary>
      /// Runs its gates in order: ISE disabled, already locked (checkout only), then the DEV-tag
      /// rule. On checkout it locks the script to the caller and stages it. It then returns the
      /// staged copy's bytes when this request has one, else the published file's bytes.
      /// </summary>
      public byte[] GetScriptContent(RequestInfo ReqInfo, PSScript script, Boolean checkout)
      {
         Int64 isemoderaw = _sys.GetISEMode();
         StageMgr staging = _sys.StageMgr;
         if (isemoderaw == AppStrings.INI.General.ISEOFF)
         {
            CtrlHelper.ThrowForbiddenError("ISE access disabled.", "ISE access disabled.");
         }
         if (checkout)
         {
            if (script.RT_Locked)
            {
               string s = String.Format("Script already checked out, by '{0}'.", script.RT_LockOwner);
               CtrlHelper.ThrowForbiddenError(s, s);
            }
         }
         // Under ISEDEVTagON every access needs the DEV tag, while under ISEDEVTagCIO only
         // checkout does. Under CIO, an untagged script can be read without checkout, but a
         // checkout request is refused.
         if ((isemoderaw == AppStrings.INI.General.ISEDEVTagON) || (checkout && (isemoderaw == AppStrings.INI.General.ISEDEVTagCIO)))
         {
            if (!_HasDEVTag(script))
            {
               string s = String.Format("Script not editable (not tagged {0}).", AppStrings.DEV_TAG_DISPLAYNAME);
               CtrlHelper.ThrowForbiddenError(s, s);
            }
         }
         if (checkout)
         {
            Log.ASR.DbgAssertFormat(_HasDEVTag(script) || isemoderaw == AppStrings.INI.General.ISEDEVTagOFF, "Violating _DEV_ tag rule: tags={0}", script.IDLIST_Tags);
            // The lock and its owner are set on the entity here. SetScriptContent requires
            // RT_Locked and clears both on check-in.
            script.RT_Locked = true;
            script.RT_LockOwner = ReqInfo.Owner;
            if (staging != null)
            {
               staging.SetStaged(script, ReqInfo);
            }
         }
         else
         {
            Log.ASR.DbgAssertFormat(_HasDEVTag(script) || isemoderaw != AppStrings.INI.General.ISEDEVTagON, "Violating _DEV_ tag rule: tags={0}", script.IDLIST_Tags);
         }
         string filename = script.FilePath;
         // A staged copy for this request takes precedence, so a user who checked out sees their
         // own uncommitted edits.
         if ((staging != null) && staging.IsStaged(script, ReqInfo))
         {
            filename = staging.GetStaged(script, ReqInfo);
         }
         return File.ReadAllBytes(filename);
      }

      /// <summary>
      /// Four cases, by content length and checkin. Non-empty without check-in updates the staged
      /// copy. Non-empty with check-in writes the final file, records history and unlocks. Empty
      /// with check-in only unlocks and unstages. Empty without check-in does nothing past the lock
      /// check.
      /// </summary>
      public void SetScriptContent(RequestInfo ReqInfo, PSScript script, byte[] content, Boolean checkin, string checkincomment)
      {
         StageMgr staging = _sys.StageMgr;
         if (!script.RT_Locked)  // Precondition: Script must be staged (and locked).
         {
            CtrlHelper.ThrowWebAPIError(String.Format("Script not checked out."));
         }
         // Zero-length content skips every write and gate in this block; only the check-in unlock
         // below can still happen.
         if (content.Length != 0)
         {  // We may have zero length, on check-in only
            Int64 isemoderaw = _sys.GetISEMode();

            if (isemoderaw == AppStrings.INI.General.ISEOFF)
            {
               CtrlHelper.ThrowForbiddenError("ISE access disabled.", "ISE access disabled.");
            }

            // IsStaged is per request, which tells the lock holder apart from other users while
            // the script is locked.
            if (!staging.IsStaged(script, ReqInfo))   // Precondition: Caller must have checked-out the script.
            {
               string s = String.Format("Script checked out by '{0}'.", script.RT_LockOwner);
               CtrlHelper.ThrowForbiddenError(s, s);
            }
            // Writes enforce the DEV tag in every mode except ISEDEVTagOFF, including
            // ISEDEVTagCIO, so the rule is stricter than for reads.
            if ((isemoderaw != AppStrings.INI.General.ISEDEVTagOFF) && (!_HasDEVTag(script)))   // Test if we are allowed to edit this script
            {
               string s = String.Format("Script not editable (not tagged {0}).", AppStrings.DEV_TAG_DISPLAYNAME);
               CtrlHelper.ThrowForbiddenError(s, s);
            }

            if (checkin)
            {
               // A blank comment is rejected only when the settings demand comments on check-in.
               if (String.IsNullOrWhiteSpace(checkincomment) && _sys.GetCheckInRequiresComment())
                  CtrlHelper.ThrowWebAPIError("Check-in comment required!");

               // Ownership passes to whoever held the lock at check-in.
               script.RT_Owner = script.RT_LockOwner;
               // _NotifyScriptChanged replaces this value right after the write, with the file's
               // last write time.
               script.RT_LastEdited = DateTime.UtcNow;     // Actual write time will be ignored!
               string finalpath = script.FilePath;
               Log.ASR.InfoFormat("{0} {1}: Check-in {2} bytes content to: {3}", script, script.GUID, content.Length, finalpath);
               // The final file is overwritten directly with the submitted bytes. The staged copy
               // is archived afterwards, not copied over.
               File.WriteAllBytes(finalpath, content);
               _NotifyScriptChanged(ReqInfo, script, checkincomment);
            }
            else
            {
               if (staging != null)
               {
                  staging.ChangeStaged(script, ReqInfo, content);
               }
            }
         }
         if (checkin)
         {
            // An empty check-in has skipped the staging check above, so it is repeated here before
            // unlocking.
            if ((content.Length == 0) && (staging != null) && !staging.IsStaged(script, ReqInfo))   // Precondition: Caller must have checked-out the script.
            {
               string s = String.Format("Script checked out by '{0}'.", script.RT_LockOwner);
               CtrlHelper.ThrowForbiddenError(s, s);
            }
            // Every check-in path, with or without content, ends by clearing the lock and removing
            // this request's staged copy.
            script.RT_Locked = false;
            script.RT_LockOwner = "";
            if (staging != null)
            {
               staging.RemoveStaged(script, ReqInfo);
            }
         }
      }

      public string GetScriptHistory(RequestInfo ReqInfo, PSScript script)
      {
         // StageMgr is used without a null check here, unlike in the content methods.
         return _sys.StageMgr.GetVersionHistory(script, ReqInfo);
      }

      /// Modifies LocalLastChanged to the actual file timestamp! BUT WON'T save anything...
      /// Note, that script.Publish() WILL modify LocalLastChanged to 'now'... however!
      private void _NotifyScriptChanged(RequestInfo reqInfo, PSScript script, String comment)
      {
         // Sets RT_LastEdited from the file on disk, adds a version history entry with the
         // comment, and then archives the staged copy. The calling method must already have
         // written the file.
         StageMgr staging = _sys.StageMgr;
         FileInfo fi = new FileInfo(script.FilePath);
         script.RT_LastEdited = fi.LastWriteTimeUtc;
         staging.AddVersionHistory(script, reqInfo, comment);
         staging.ArchiveStaged(script, reqInfo);
      }

      /// <summary>
      /// Ownership is checked with checkScriptTeam set, and the name is validated before
      /// _sys.CreateDevScript stores the content. A null result from creation is returned as is,
      /// with no history entry.
      /// </summary>
      public PSScript CreateScript(RequestInfo reqInfo, string name, long ownerID, byte[] content)
      {
         RoleAssignment myowner = _CreationOwnerCheck(reqInfo.Roles, ownerID, checkScriptTeam: true);
         name = _CheckFilename(name);
         PSScript upload = _sys.CreateDevScript(name, content, myowner.GetOwnerSpecifier());
         if (upload != null)
         {
            upload.RT_Owner = reqInfo.Owner;
            upload.RT_LastEdited = DateTime.UtcNow;    // not needed as new scripts are never checked-out, but clean
            string finalpath = upload.FilePath;
            Log.ASR.InfoFormat("{0} {1} (Owner={2}): {3} bytes content uploaded to: {4}", upload, upload.GUID, upload.MyOwner_ID, content.Length, finalpath);

            // With an uploading user, report the arriving file too!
            string comment = String.Format("Upload from {0} ({1} Bytes), as {2}", reqInfo.SourceIP, content.Length, myowner.GetOwnerDbgString());
            // The history comment records source IP, byte count and owner, and doubles as the
            // upload record for the new script.
            _NotifyScriptChanged(reqInfo, upload, comment);
         }
         return upload;
      }

      /// <summary>
      /// Returns the name unchanged or throws. A name must be longer than four characters and end
      /// in .ps1 or .vbs, compared case-insensitively, with no invalid file name characters.
      /// "x.ps1" (5 characters) passes, ".ps1" (4) is rejected, and "a|b.ps1" is rejected at
      /// zero-based position 1.
      /// </summary>
      private String _CheckFilename(String ScriptName)
      {
         if (String.IsNullOrEmpty(ScriptName))
         {
            CtrlHelper.ThrowWebAPIError("Invalid filename - empty.");
         }
         if (ScriptName.Length <= 4)
         {
            CtrlHelper.ThrowWebAPIError(String.Format("Invalid filename '{0}' - too short.", ScriptName));
         }
         if (!ScriptName.EndsWith(".ps1", StringComparison.OrdinalIgnoreCase) && !ScriptName.EndsWith(".vbs", StringComparison.OrdinalIgnoreCase))
         {
            CtrlHelper.ThrowWebAPIError(String.Format("Invalid filename '{0}' - must be '*.ps1' or '*.vbs'.", ScriptName));
         }
         int ch = ScriptName.IndexOfAny(Path.GetInvalidFileNameChars());
         if (ch != -1)
         {
            CtrlHelper.ThrowWebAPIError(String.Format("Invalid filename '{0}' - invalid character at position {1}.", ScriptName, ch));
         }
         return ScriptName;
      }

      #endregion

      #region ISelection

      /// <summary>
      /// The type string is resolved through the system entity context, and its schema's direct
      /// BaseSchema must be ISelection.Schema. A type that derives through an intermediate schema
      /// is reported as not found.
      /// </summary>
      public ISelection CreateSelection(RequestInfo req, String type, string DisplayName, long ownerID, string Comment, string TagNames)
      {
         RoleAssignment myowner = _CreationOwnerCheck(req.Roles, ownerID, false);
         EntityContext ctx = _sys.SystemEntityContext;
         EntitySchema schema = ctx.GetRegisteredSchema(type);
         if (schema == null)
         {
            CtrlHelper.ThrowNotFoundError(String.Format("No such type in CreateSelection: '{0}'", type));
         }
         else if (schema.BaseSchema != ISelection.Schema)
         {
            CtrlHelper.ThrowNotFoundError(String.Format("No such ISelection type: '{0}'", type));
         }
         // Created as a private entity and filled in before Publish. Tag names are turned into tag
         // IDs through UNSYNC_GrantTagNames, and Realtime is always set.
         var item = (ISelection)ctx.CreatePrivateEntity(schema);
         Log.OData.DbgAssertFormat(item != null, "Unexpected Selection type in CreateSelection: {0}", type);
         item.SetMyOwner(myowner);
         item.DisplayName = DisplayName;
         item.Comment = Comment;
         item.IDLIST_Tags = UNSYNC_GrantTagNames(TagNames);
         item.Realtime = true;
         item.Publish(null, throwOnError: false);
         return item;
      }

      /// <summary>
      /// Selections other than SelectionQuery run with no input values. For a SelectionQuery, the
      /// declared input names come from the comma-separated RT_InputNames property.
      /// </summary>
      public QueryResult RunSelection(RequestInfo req, ISelection me, String[] inputs, String[] names, String filter, Boolean verbose)
      {
         var sel = me as SelectionQuery;
         if (sel == null)
         {
            return _sys.UNSYNC_GetQueryData(req, null, me, filter, null, verbose);
         }
         string[] myinputnames = ModelHelper.GetStrCollProp(sel, ISelection.SchemaProperties.RT_InputNames, ",").ToArray();
         if (names == null)
         {
            // When the caller gives no names, the declared list is used in its own order. With
            // RT_InputNames "a,b", inputs ["1","2"] are therefore taken as a and b.
            names = myinputnames.ToArray();
         }
         _CheckInputThrow(me, myinputnames, names, inputs);
         ParamStringValues inputValues = ParamStringValues.FromLists(names, inputs);
         return _sys.UNSYNC_GetQueryData(req, null, me, filter, inputValues, verbose);
      }

      private void _CheckInputThrow(ISelection sel, string[] inputnames, string[] names, string[] inputs)
      {
         // _CheckInput signals an error with a non-empty message, which is logged and then thrown
         // as a web API error.
         String res = _CheckInput(inputnames, names, inputs);
         if (!String.IsNullOrEmpty(res))
         {
            Log.ASR.DbgAssertFormat("Query '{0}' input error: {1}", sel.ToStringD(), res);
            CtrlHelper.ThrowWebAPIError(res);
         }
      }

      /// Called by the custom SelectionQuery "official" PUT action. Checks team ownership of referenced items
      public bool BeforeChange(RequestInfo ReqInfo, SelectionQuery Update, SelectionQuery OriginalEntity)
      {
         EntityContext ctx = GetCtx();
         if (Update is QueryScripted)
         {
            _BeforeChange(ctx, Update as QueryScripted, OriginalEntity as QueryScripted);
         }
         else if (Update is QueryDir)
         {
            _BeforeChange(ctx, Update as QueryDir, OriginalEntity as QueryDir);
         }
         return true;
      }

      /// <summary>
      /// Checks that each referenced script, the target and every profile script is public or owned
      /// by the original entity's parent owner. It then rewrites the profile proxy list from the
      /// resolved entities and clears the credential reference.
      /// </summary>
      void _BeforeChange(EntityContext ctx, QueryScripted Update, QueryScripted OriginalEntity)
      {
         // reject script ID if not owned by a matching team
         long scriptid = Update.RT_ScriptID;
         if (!ModelHelper.PublicOrHasParentOwner<ScriptItem>(scriptid, OriginalEntity))
         {
            _ThrowTeamDeniedReference("Query Script", ModelHelper.DbgGetParentOwnerError<ScriptItem>(scriptid, OriginalEntity));
         }
         // SetQueryScript binds the script ID; when a script results, its parameters get proxies
         // through _GrantParamProxies.
         ScriptRef script = Update.SetQueryScript(ctx, scriptid);
         if (script != null)
         {
            // Process new input params
            _GrantParamProxies(ctx, script.MyScriptParameters);
         }
         // reject target if not owned by a matching team
         long targetID = Update.MyTargetItem_ID;
         if (!ModelHelper.PublicOrHasParentOwner<TargetItem>(	targetID, OriginalEntity))
         {
            _ThrowTeamDeniedReference("Target", ModelHelper.DbgGetParentOwnerError<TargetItem>(targetID, OriginalEntity));
         }
         // check profile scriptproxies individually - none must be foreign owned!
         Boolean unsync = false;
         // The stored ID list is resolved to ScriptProxy entities so each proxy's script can be
         // checked for ownership.
         IEnumerable<ScriptProxy> proxies = Update.IDLIST_MyMMProfileScriptProxies.ToEntities<ScriptProxy>(ctx, true, unsync);
         IEnumerable<ScriptRef> scripts = proxies.Select((ScriptProxy proxy) => { return proxy.MyScript; });
         if (!ModelHelper.PublicOrHaveParentOwner(scripts, OriginalEntity))
         {
            _ThrowTeamDeniedReference("Profile Script", ModelHelper.DbgGetParentOwnerError(scripts, OriginalEntity));
         }
         // Re-serializing from the resolved proxies stores the list in the form that
         // ToSerializedIDs produces.
         Update.IDLIST_MyMMProfileScriptProxies = proxies.ToSerializedIDs(unsync);
         // reset credential ID to 0
         Update.MyUserCredential_ID = (long)WellKnownIDs.NullID;
      }

      /// <summary>
      /// Copies ValDirScope as the single entry of ValParamInputs, stored newline-separated. The
      /// target is cleared, and a credential not owned by a matching team is rejected.
      /// </summary>
      void _BeforeChange(EntityContext ctx, QueryDir Update, QueryDir OriginalEntity)
      {
         // write valparam-equivalent FilterDir -> new InputParams
         String[] inputs = new[] { Update.ValDirScope };
         ModelHelper.SetStrCollProp(Update, SelectionQuery.SchemaProperties.ValParamInputs, inputs, "\n");
         // reset target to 0; reject credentials if not owned by a matching team
         Update.MyTargetItem_ID = (long)WellKnownIDs.NullID;
         long credID = Update.MyUserCredential_ID;
         if (!ModelHelper.PublicOrHasParentOwner<UserCredentials>(credID, OriginalEntity))
         {
            _ThrowTeamDeniedReference("Credential", ModelHelper.DbgGetParentOwnerError<UserCredentials>(credID, OriginalEntity));
         }
      }

      /// Used when an 'auto-update' (non-POST/PUT API operation - e.g, MailIn) modifies query contents and wants to have the change 'published'
      public void NotifySelectionChanged(ISelection sel, Boolean force)
      {
         // force notifies by ID only; otherwise the entity itself is passed to NotifyQueryChanged.
         if (force)
         {
            _sys.NotifyQueryChanged(sel.ID);
         }
         else
         {
            _sys.NotifyQueryChanged(sel);
         }
      }
      public void NotifySelectionUsed(ISelection sel)
      {
         _sys.NotifyQueryUsed(sel);
      }

      #endregion

      /// Called by Controller during CreateConnector (POST /ConnectSvcs)
      public WebSvcConnect CreateWebSvc(RequestInfo req, String title, String comment, Boolean active)
      {
         // Unlike the other create methods, no owner check or owner assignment happens. The
         // connector is published and then the license status is refreshed.
         EntityContext ctx = GetCtx();
         var entity = ctx.CreatePrivateEntity<WebSvcConnect>();
         entity.DisplayName = title;
         entity.Comment = comment;
         entity.Active = active;
         entity.Publish(null, throwOnError: false);
         Log.ASR.InfoFormat("{0} created ('{1}').", entity, entity.DisplayName);
         RefreshLicStatus();   // Small changes may have important impact!
         return entity;
      }

      /// Called by Controller during GetConnectors & CreateConnector (GET,POST /WebSvcConnect)
      private IEnumerable<WebSvcConnect> CheckWebSvc(RequestInfo req)
      {
         // Jobs: (a) triggers update of connector status (not done via regular Event mechanism!), (b) filters out foreign/private teams
         if (!_sys.GetStartASREnabled())
         {
            CtrlHelper.ThrowForbiddenError("WebSvc Connector not licensed.", null);
         }
         IEnumerable<WebSvcConnect> all = GetCtx().GetEntities<WebSvcConnect>(false);
         _RefreshLicStatus(all);
         all = _GetWebSvcConnectors(all, req);
         return all;
      }
   }
}
