/*
 * Builds the business layer from the current licence and settings, and serves the
 * service-interface members that deal with starting and cancelling actions, team and role
 * accounts, targets, credential usage and the inbound and outbound e-mail connectors. The
 * constructor reads the licence once. The two user registries and the connector limits are taken
 * from it, and e-mail-in processing is started with a token that Dispose cancels. Connector
 * instances past the licence limits are marked RT_NoLicense each time the status is refreshed: at
 * construction, when an inbound instance is created, and before inbound mail is matched to
 * instances. Element creation and ownership changes go through shared owner checks, and
 * account-to-action links are kept in step by diffing the wanted list against the existing MN
 * entities.
 */
namespace Com.JalteRix.VSR.SCR.BLServices {
    using Com.JalteRix.Util.Entities.Framework;
    using Com.JalteRix.Util.Entities.WebApiSupport;
    using Com.JalteRix.Util.Logging;
    using Com.JalteRix.Util.Util;
    using Com.JalteRix.VSR.Base.ModelData;
    using Com.JalteRix.VSR.Base.Services;
    using Com.JalteRix.VSR.Base.Settings;
    using Com.JalteRix.VSR.BE.License;
    using Com.JalteRix.VSR.BE.ResourceMgr;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Text.RegularExpressions;
    using System.Threading;

    // BLLayer partial class - its construction, and the members of the service interfaces that the other parts lack
    public partial class BLLayer {

        /// <summary>
        /// Its token is handed to the e-mail-in start; Dispose cancels it between stopping and
        /// disposing that work.
        /// </summary>
        private readonly CancellationTokenSource _Closing = new CancellationTokenSource();

        /// <summary>The business layer over the service's core; the limits come from the licence and the settings.</summary>
        public BLLayer(AppSystem sys) : base(sys.ConfigHandler) {
            _sys = sys;
            // Without a current licence a LicFull stands in. The registry lambdas below read their
            // limits from this one object each time they are called, not by asking sys for the
            // licence again.
            var lic = sys.GetCurrentLicense() ?? new LicFull();
            // Licensed users and end users get separate seat registries; the end-user check runs
            // under the licEndUser module.
            _licensedUsers = new UserRegistry(() => lic.UserLimit, user => LicenseOperations.CheckUserLicense(lic, user));
            _endUsers = new UserRegistry(() => lic.EndUserLimit, user => LicenseOperations.CheckUserLicense(LicenseModule.licEndUser, lic, user));
            // This field is only ever 0 or 1 here, set by the "MaxActions" test flag.
            _maxActions = sys.AppEnvCfg.GetTestFlag("MaxActions") ? 1 : 0;
            // The web limit and the micro limit are added together when web connectors are marked
            // in _RefreshLicStatus.
            _maxWebs = lic.WebsLimit;
            _maxUnlimitedWebs = lic.WebsMicroLimit;
            _maxEIns = lic.EmailInLimit;
            _ALLOWCHANGEPUBLIC_ = false;
            // This must come after the limit fields are set, because the refresh reads _maxWebs,
            // _maxUnlimitedWebs and _maxEIns.
            RefreshLicStatus();
            // E-mail-in starts last, once the instances' licence flags are current.
            _StartEmailIn(sys, _Closing.Token);
        }

        public void Dispose() {
            // The order is stop e-mail-in, then cancel the token it was started with, then dispose
            // it.
            _StoppingEmailIn();
            _Closing.Cancel();
            _DisposeEmailIn();
        }

        #region ISystem

        public CurrentRoles CreateRoles(string requestor, string auth, List<RoleAssignment> assms, string authSource) {
            // The setting is read from the INI General section, falling back to
            // AppStrings.EUActionNumDefault, and narrowed from long to int.
            int maxEUActions = (int)_sys.AppEnvCfg.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.EUActionNum, AppStrings.EUActionNumDefault);
            return new CurrentRolesImpl(requestor, auth, assms, authSource, _sys.AppEnvCfg.GetMaxOperatorReports(), maxEUActions);
        }

        #endregion

        #region IActionMgr

        /// <summary>Starts the action on the targets of tids (or its own), with the licence checked.</summary>
        public IEnumerable<JobControl> StartAction(ActionContextItem me, ActionParams parms, string tids, string[] Options, int[] runFlags) {
            // Only an ActionContext can run; any other item goes to _rejectRequest with the
            // request's source.
            var ac = me as ActionContext;
            if (ac == null)
                _rejectRequest(me, "Can't run ActionContextItem", parms.ReqInfo.Source);
            // tids is a comma-separated ID list. An unknown ID raises not-found in
            // _GetElementsByID, and targets owned by another team are refused before they override
            // the action's own targets.
            if (!string.IsNullOrEmpty(tids)) {
                var targets = _GetElementsByID<TargetItem>(tids).ToList();
                if (!ModelHelper.PublicOrHaveParentOwner(targets, me))
                    _ThrowTeamDeniedReference("target", ModelHelper.DbgGetParentOwnerError(targets, me));
                parms.TargetsOvr = targets;
            }
            else if (parms.Action.IsZombie())   // a run configuration (copy of the action) runs on the action's targets
                parms.TargetsOvr = ac.GetMyTargets().ToList();
            if (parms.Action.IsZombie())   // the run configuration's start counts for its action
                ac.IncrementUseCount();
            // The licence check is on for this path.
            return _StartAction(ac, parms, Options, runFlags, true);
        }

        /// <summary>Cancels the running jobs of the action.</summary>
        public IEnumerable<JobControl> CancelAction(RequestInfo reqInfo, ActionContextItem me) {
            // Only jobs of this action that are still running are picked.
            var running = GetCtx().GetEntities<JobControl>(false).Where(j => j.MyContext_ID == me.ID && j.Running).ToList();
            // Only jobs for which CancelJob returns true are counted. For example, with 3 running
            // and 2 cancelled, the log reads "2 of 3".
            var cancelled = running.Where(j => _sys.CancelJob(reqInfo, j.ID, "Cancelled by " + reqInfo.Owner)).ToList();
            Log.ASR.InfoFormat("{0}: {1} of {2} running jobs cancelled by '{3}'.", me, cancelled.Count, running.Count, reqInfo.Owner);
            return cancelled;
        }

        IEnumerable<JobControl> _StartAction(ActionContext ac, ActionParams parms, string[] options, int[] runFlags, bool checkLicense) {
            // The licence check is skipped when checkLicense is false; a failed check goes to
            // _rejectRequest.
            if (checkLicense && !_IsStartActionLicensed())
                _rejectRequest(ac, AppStrings.NotLicensed, parms.ReqInfo.Source);
            JobControl job = null;
            try {
                // A runner exception is logged with the action and then passed to _rejectRequest
                // with its message.
                job = _sys.RunnerService.RunJob(parms, options, runFlags, ac);
            }
            catch (Exception ex) {
                Log.ASR.Warn(ex, string.Format("Starting {0} failed.", ac.ToStringD()));
                _rejectRequest(ac, ex.Message, parms.ReqInfo.Source);
            }
            // The caller always gets a one-element sequence.
            return new[] { job };
        }

        #endregion

        #region IRoleMgr

        public RoleAssignment CreateAccount(Role role, string displayName, ClaimScope claimScope, string domain,
            string claimName, string claimsType, string claimsValue, string IDLIST_ActionIDs) {
            // A null role is reported as not found before anything is created.
            if (role == null)
                CtrlHelper.ThrowNotFoundError("No such role.");
            var account = GetCtx().CreatePrivateEntity<RoleAssignment>();
            account.Role = role;
            account.DisplayName = displayName;
            account.Scope = claimScope;
            // Null texts are stored as "", so CheckClaimsData can call EndsWith and the whitespace
            // checks on them.
            account.Domain = domain ?? "";
            account.ClaimName = claimName ?? "";
            account.ClaimType = claimsType ?? "";
            account.ClaimValue = claimsValue ?? "";
            // The claim is validated on the filled-in entity before Publish; a non-empty message
            // goes to ThrowWebAPIError.
            string error = CheckClaimsData(account);
            if (!string.IsNullOrEmpty(error))
                CtrlHelper.ThrowWebAPIError(error);
            account.Publish();
            // Action links are made after Publish, from the comma-separated ID list.
            SYNC_AssignActionsToAccount(account, IDLIST_ActionIDs);
            Log.ASR.InfoFormat("{0} created for role {1} ('{2}').", account, role.DisplayName, displayName);
            return account;
        }

        /// <summary>The elements that the team account owns become public; how many.</summary>
        public int ResetTeamAccountOwnership(RoleAssignment account) {
            // Every owned entity in the context whose owner ID is this account is set to NullID,
            // which makes it public; the count is returned.
            var owned = GetCtx().GetEntities<BaseOwnedEntity>(false).Where(e => e.MyOwner_ID == account.ID).ToList();
            foreach (var e in owned)
                e.MyOwner_ID = WellKnownIDs.NullID;
            Log.ASR.InfoFormat("{0}: {1} owned elements made public.", account, owned.Count);
            return owned.Count;
        }

        /// <summary>Why the account's claim can't be used, or "".</summary>
        public string CheckClaimsData(RoleAssignment account) {
            // The checks run in order and the first failure wins. For example, with ClaimType
            // "primarysid" (case-insensitive suffix "sid") and value "abc", a value that fails
            // _SidPattern gives "Invalid SID 'abc'."
            if (string.IsNullOrWhiteSpace(account.ClaimValue))
                return "Claim value missing.";
            if (account.ClaimType.EndsWith("sid", StringComparison.OrdinalIgnoreCase) && !Regex.IsMatch(account.ClaimValue, _SidPattern))
                return string.Format("Invalid SID '{0}'.", account.ClaimValue);
            // An Active Directory claim needs a domain; the "" that CreateAccount stores for null
            // fails here.
            if (account.Scope == ClaimScope.ActiveDirectory && string.IsNullOrWhiteSpace(account.Domain))
                return "Domain missing.";
            return "";
        }

        /// <summary>The account is given exactly the actions of the list.</summary>
        public RoleAssignment SYNC_AssignActionsToAccount(RoleAssignment account, string actionIDs) {
            // An unknown ID in the list raises not-found before any link is touched.
            var actions = _GetElementsByID<ActionContextItem>(actionIDs ?? "").ToList();
            var mns = account.NavigateMN<MNRoleActionRestriction>(RoleAssignment.SchemaProperties.MNRoleActions).ToList();
            // This is a diff against the existing links. If an account is linked to A and B and
            // the list is "B,C", the A link is deleted, a C link is created and B is left alone.
            foreach (var mn in mns.Where(mn => !actions.Contains(mn.GetActionContextItem())))
                GetCtx().DeleteEntity(mn);
            foreach (var action in actions.Where(a => !mns.Any(mn => mn.GetActionContextItem() == a))) {
                var mn = GetCtx().CreatePrivateEntity<MNRoleActionRestriction>();
                mn.SetActionContextItem(action);
                mn.SetRoleAssignment(account);
                mn.Publish();
            }
            // Computed properties are refreshed after the links change.
            account.SetComputedProps();
            return account;
        }

        /// <summary>The action is assigned to exactly these accounts.</summary>
        public IEnumerable<RoleAssignment> SYNC_SetAssignedAccountsToAction(ActionContextItem action, IEnumerable<RoleAssignment> accounts) {
            var wanted = accounts.ToList();
            // Every account in the context is compared: has is whether it links the action now,
            // want is whether it is in the wanted list.
            foreach (var account in GetCtx().GetEntities<RoleAssignment>(false).ToList()) {
                var ids = IDList.ToIDs(account.GetMNRoleActions()).ToList();
                bool has = ids.Contains(action.ID), want = wanted.Contains(account);
                if (has == want)
                    continue;
                // Only accounts whose state differs are rewritten, with their full ID list plus or
                // minus this action, through SYNC_AssignActionsToAccount.
                if (want) ids.Add(action.ID); else ids.Remove(action.ID);
                SYNC_AssignActionsToAccount(account, IDList.ToSerializedIDs(ids));
            }
            // The wanted list is returned as given, not reloaded.
            return wanted;
        }

        #endregion

        #region ITargetMgr

        public Target CreateTarget(RequestInfo req, string DisplayName, long OwnerID, string ComputerName, string Comment, IEnumerable<string> TagNames) {
            // The result is null for a public element; otherwise it is a team account the caller
            // may use.
            var role = _CreationOwnerCheck(req.Roles, OwnerID);
            var ent = GetCtx().CreatePrivateEntity<Target>();
            ent.SetMyOwner(role);
            _SetTargetValues(ent, DisplayName, ComputerName, Comment, TagNames);
            // Owner holds the request's owner name; the owning account is set separately through
            // SetMyOwner.
            ent.Owner = req.Owner;
            ent.Publish();
            return ent;
        }

        public TargetContainer CreateTargetContainer(RequestInfo req, string DisplayName, long OwnerID, string Comment, IEnumerable<string> TagNames) {
            var role = _CreationOwnerCheck(req.Roles, OwnerID);
            var ent = GetCtx().CreatePrivateEntity<TargetContainer>();
            ent.SetMyOwner(role);
            // A container gets no computer name; _SetTargetValues only sets it on a
            // TargetConnection anyway.
            _SetTargetValues(ent, DisplayName, "", Comment, TagNames);
            ent.Owner = req.Owner;
            ent.Publish();
            return ent;
        }

        /// <summary>A target's port is its remoting default (0) or one of 1..65535.</summary>
        public bool ValidatePort(TargetConnection target) {
            // For example, 5985 and 0 pass, while -1 and 70000 fail.
            return target.Port == 0 || (target.Port >= PORT_MIN && target.Port <= PORT_MAX);
        }

        private void _SetTargetValues(TargetItem target, string name, string computer, string comment, IEnumerable<string> tags) {
            target.DisplayName = name;
            target.Comment = comment ?? "";
            var connection = target as TargetConnection;
            if (connection != null)
                connection.ComputerName = computer ?? "";
            // Tag names are granted as tag items, and their IDs are stored as a serialized list.
            target.IDLIST_Tags = IDList.ToSerializedIDs(UNSYNC_GrantTagItems(tags ?? new string[0]), true);
        }

        #endregion

        #region IUserCredsMgr

        public IEnumerable<EntityInfo> GetUsedBy(RequestInfo reqInfo, UserCredentials entity) {
            // Results are gathered in a fresh context, so the entities used for the answer are
            // kept apart from the working context.
            EntityContext dstctx = new EntityContext(ModelHelper.GetEntityInfoRegistry());
            RequestInfo guard = Dehydrator.GetGuard(reqInfo, entity);
            Dehydrator.Dehydrate(guard, dstctx, entity.GetMyActionContexts(), "Action");
            Dehydrator.Dehydrate(guard, dstctx, entity.GetMyTargetItems(), "Target");
            // Credential references in parameters are mapped to their actions, which are listed as
            // "Action parameter".
            Dehydrator.Dehydrate(guard, dstctx, entity.GetMyParamCredentialRefs().Select(p => p.GetMyAction()), "Action parameter");
            Dehydrator.Dehydrate(guard, dstctx, entity.GetMySelections(), "Query");
            return dstctx.GetEntities<EntityInfo>();
        }

        #endregion

        #region IConnectorMgr

        public EmailInInstance CreateEmailInInstance(RequestInfo req, string title, string comment, bool active) {
            var entity = GetCtx().CreatePrivateEntity<EmailInInstance>();
            entity.DisplayName = title;
            entity.Comment = comment;
            entity.Active = active;
            // Publish errors don't throw here; the status refresh below then counts the new
            // instance against the limit.
            entity.Publish(null, throwOnError: false);
            Log.ASR.InfoFormat("{0} created ('{1}').", entity, entity.DisplayName);
            RefreshLicStatus();
            return entity;
        }

        /// <summary>Marks the connector instances beyond the licence's limits (RT_NoLicense); all instances.</summary>
        public IEnumerable<IConnectInstance> RefreshLicStatus() {
            // Web connectors are measured against the summed web limits, and e-mail-in instances
            // against _maxEIns.
            _RefreshLicStatus(GetCtx().GetEntities<WebSvcConnect>(false));
            _RefreshLicStatus(GetCtx().GetEntities<EmailInInstance>(false), _maxEIns);
            return GetCtx().GetEntities<IConnectInstance>(false);
        }

        private void _RefreshLicStatus(IEnumerable<WebSvcConnect> all) {
            _RefreshLicStatus(all.Cast<IConnectInstance>(), _maxWebs + _maxUnlimitedWebs);
        }

        private static void _RefreshLicStatus(IEnumerable<IConnectInstance> all, int max) {
            int licensed = 0;
            // Instances are taken in ID order, and only active ones count, because && skips the
            // increment for inactive ones. With max 2, active IDs 3, 5 and 8 and inactive 4, only
            // 8 is marked; 4 is never marked.
            foreach (var instance in all.OrderBy(i => i.ID))
                instance.RT_NoLicense = instance.Active && ++licensed > max;
        }

        /// <summary>The web service connectors registered for the caller's address.</summary>
        private IEnumerable<WebSvcConnect> _GetWebSvcConnectors(IEnumerable<WebSvcConnect> all, RequestInfo req) {
            // The result is materialized, so the filter runs once.
            return all.Where(w => _MatchesSource(w.SourceIP, req.SourceIP)).ToList();
        }

        private static bool _MatchesSource(string registered, string source) {
            // Entries are split on comma, semicolon or space; a null registration matches nothing.
            foreach (var entry in (registered ?? "").Split(new[] { ',', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries)) {
                IPAddress ip;
                // "*" admits any source; otherwise the entry must equal the source address,
                // ignoring case.
                if (entry == "*" || entry.Equals(source, StringComparison.OrdinalIgnoreCase))
                    return true;
                if (entry.Equals(AppStrings.WebSvcConnectorSelfIP, StringComparison.OrdinalIgnoreCase) && IPAddress.TryParse(source, out ip) && IPAddress.IsLoopback(ip))
                    return true;
            }
            return false;
        }

        /// <summary>Sends a mail through the e-mail notification connector (its connector test).</summary>
        public bool EmailConnectorSend(RequestInfo reqInfo, string to, string subject, string bodyT, string bodyH) {
            // The mail goes out through _sys.Notifier; with none set up, the call is refused
            // through ThrowWebAPIError.
            if (_sys.Notifier == null)
                CtrlHelper.ThrowWebAPIError(AppStrings.EOutConnector + " not configured.");
            // Recipients are split on comma or semicolon, and an empty result is refused.
            var recipients = (to ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (recipients.Length == 0)
                CtrlHelper.ThrowWebAPIError("Recipient missing.");
            // A missing HTML body is sent as "".
            return _sys.Notifier.Notify(recipients, subject, bodyT, bodyH ?? "");
        }

        #endregion

        #region IEmailInServices

        public bool GetEmailInEnabled() {
            var eic = GetEmailInConnector();
            // The connector must exist and be active.
            return eic != null && eic.Active;
        }

        /// <summary>The inbound instance that admits the mail's sender to start the action; error says why none does.</summary>
        public EmailInInstance VerifyEmailIn(ActionContextItem me, IEnumerable<EmailInInstance> eins, RequestInfo ReqInfo, out string error) {
            var errors = new List<string>();
            // The first instance that is active, licensed and whose role restriction, if any, can
            // see the action is returned with error set to "".
            foreach (var ein in eins) {
                var role = ein.MyRoleRestriction;
                string pre = string.Format("Email from {0} ({1} '{2}')", ReqInfo.Owner, AppStrings.EInConnector, ein.DisplayName);
                if (!ein.Active)
                    errors.Add(pre + ": disabled.");
                else if (ein.RT_NoLicense)
                    errors.Add(string.Format("{0}: not licensed - too many enabled {1} instances.", pre, AppStrings.EInConnector));
                else if (role != null && !CurrentRolesImpl.IsActionVisible(role, me))
                    errors.Add(string.Format("{0}: Account '{1}' denies access to Action '{2}'", pre, role.DisplayName, me.DisplayName));
                else {
                    error = "";
                    return ein;
                }
            }
            // Each refused instance adds its reason, joined with commas; with no instances at all,
            // the sender is reported as not registered.
            error = errors.Count > 0 ? string.Join(",", errors) : string.Format("Sender '{0}' not registered for {1}.", ReqInfo.Owner, AppStrings.EInConnector);
            return null;
        }

        /// <summary>The inbound instances for the mail's sender (an instance without a source address admits everyone).</summary>
        public IEnumerable<EmailInInstance> CheckEInInstance(RequestInfo req) {
            // The refresh comes first so that RT_NoLicense is current when VerifyEmailIn checks
            // it.
            RefreshLicStatus();
            // A blank SourceEmail admits every sender. Otherwise the comma- or semicolon-separated
            // addresses are trimmed and compared with the owner, ignoring case.
            return GetCtx().GetEntities<EmailInInstance>(false)
                .Where(e => string.IsNullOrWhiteSpace(e.SourceEmail) || e.SourceEmail.Split(',', ';').Any(s => s.Trim().Equals(req.Owner, StringComparison.OrdinalIgnoreCase)))
                .ToList();
        }

        public IRunner GetRunner() {
            return _sys.RunnerService;
        }

        public bool IsStartActionLicensed() {
            return _IsStartActionLicensed();
        }

        #endregion

        #region Helpers of the other parts

        /// <summary>The owner account of a new element: public (0) for admins, else a team account of the caller.</summary>
        private RoleAssignment _CreationOwnerCheck(CurrentRoles roles, long ownerID, bool checkScriptTeam = false) {
            // Only admin or team roles may create elements.
            if (!roles.IsAdminRole() && !roles.IsTeamRole())
                CtrlHelper.ThrowForbiddenError("This operation requires a ScriptRunner Admin or Team Admin.", AppStrings.PermissionDenied);
            // Public ownership (NullID) is refused for team roles, and null is returned for
            // admins.
            if (ownerID == WellKnownIDs.NullID) {
                if (roles.IsTeamRole())
                    CtrlHelper.ThrowForbiddenError("Team admins can't create public elements.", AppStrings.PermissionDenied);
                return null;
            }
            var owner = GetCtx().GetEntity<RoleAssignment>(ownerID);
            // The owner ID must name an existing team account.
            if (owner == null || !owner.IsATEAMAccount())
                CtrlHelper.ThrowNotFoundError(string.Format("No such team account: {0}", ownerID));
            // A team role may only assign one of its own teams.
            if (roles.IsTeamRole() && !roles.GetMyTeams().Contains(owner))
                CtrlHelper.ThrowForbiddenError("Not owning", "Not owning");
            return owner;
        }

        /// <summary>The new owner account of an element (null: public, where allowed).</summary>
        private RoleAssignment _ChangeOwnerCheck(EntityContext ctx, long newOwnerID, bool allowPublic) {
            // Unlike the creation check, the caller's roles are not checked here; the caller
            // passes allowPublic.
            if (newOwnerID == WellKnownIDs.NullID) {
                if (!allowPublic)
                    CtrlHelper.ThrowForbiddenError("Elements can't be made public.", AppStrings.PermissionDenied);
                return null;
            }
            var owner = ctx.GetEntity<RoleAssignment>(newOwnerID);
            if (owner == null || !owner.IsATEAMAccount())
                CtrlHelper.ThrowNotFoundError(string.Format("No such team account: {0}", newOwnerID));
            return owner;
        }

        private void _ThrowTeamDeniedReference(string type, string name) {
            CtrlHelper.ThrowForbiddenError(string.Format("Team access denied: {0} '{1}' belongs to another team.", type, name), AppStrings.PermissionDenied);
        }

        /// <summary>The number of parameter values; parameters and values must pair up.</summary>
        private int _checkArgs(ActionContext me, long[] ScriptParameters, string[] Values) {
            // A null array counts as zero. For example, 3 parameters with 2 values is an error,
            // while both null returns 0.
            int parms = ScriptParameters == null ? 0 : ScriptParameters.Length;
            int values = Values == null ? 0 : Values.Length;
            if (parms != values)
                CtrlHelper.ThrowWebAPIError(string.Format("Error changing parameters for action '{0}': {1} parameters, {2} values.", me.DisplayName, parms, values));
            return parms;
        }

        /// <summary>Every parameter gets its proxy (parameter values reference parameters through them).</summary>
        private void _GrantParamProxies(EntityContext ctx, IEnumerable<ScriptParameter> parameters) {
            // Only parameters without a proxy are connected, so a repeat call adds nothing.
            foreach (var p in parameters.Where(p => p.MyParamProxy == null))
                ProxyHelper.ConnectProxy<ParamProxy>(ctx, p, p.DisplayName, p.GUID, ScriptParameter.SchemaProperties.MyParamProxy, true, true);
        }

        private IEnumerable<T> _GetElementsByID<T>(string IDLIST, bool unsync = true) where T : BaseEntity {
            // IDs are split on commas, and a null list is treated as "".
            var ids = IDList.ToIDs(IDLIST ?? "", ',').ToList();
            var elements = ids.Select(id => GetCtx().GetEntity<T>(id)).ToList();
            // One unknown ID fails the whole list, and the message quotes the full ID list.
            if (elements.Contains(null))
                CtrlHelper.ThrowNotFoundError(string.Format("No such {0}: {1}", typeof(T).Name, IDLIST));
            return elements;
        }

        private List<MNActionTarget> _GetMNsToRemove(ActionContext me, IEnumerable<TargetItem> targets) {
            // These are the links whose target is not in the new set.
            return me.NavigateMN<MNActionTarget>(ActionContext.SchemaProperties.MyTargets).Where(mn => !targets.Contains(mn.GetMyTargetItem())).ToList();
        }

        private List<TargetItem> _GetTargetsToAdd(ActionContext me, IEnumerable<TargetItem> targets) {
            // These are the targets not yet linked to the action.
            var existing = me.GetMyTargets().ToList();
            return targets.Where(t => !existing.Contains(t)).ToList();
        }

        private List<TargetItem> _GetTargetsToRemove(IEnumerable<MNActionTarget> mns) {
            // These are the targets of the given links.
            return mns.Select(mn => mn.GetMyTargetItem()).ToList();
        }

        #endregion
    }
}
