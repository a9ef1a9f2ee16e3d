/*
 * Serves OData reads, updates, deletes and two custom actions for RoleAssignment accounts. The
 * controller carries an AllowRole attribute naming RoleEditor. Reads are narrowed by the caller's
 * roles: admins see everything, team-role callers see their own team accounts plus operator and
 * end-user accounts, and any other caller gets a forbidden error. Updates trim the claim fields
 * before the base update and sync allowed actions afterwards. Deleting a team triggers a
 * role-manager ownership reset under a lock. CreateAccount and ValidateClaimData are registered on
 * the model builder, and their parameter names must match the keys the handlers read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
    /// <summary>
    /// RoleAssignment microapp controller
    /// </summary>
    [AllowRole(Roles = "RoleEditor")]
    public class RoleAssignmentController : AuthorizedController<RoleAssignment> {

        /// <summary>
        /// Filters result for Get requests
        /// </summary>
        protected override IEnumerable<RoleAssignment> FilterGetEntities(IEnumerable<RoleAssignment> entities) {
            // The base filter runs first, so the role checks below can only narrow what it lets
            // through.
            entities = base.FilterGetEntities(entities);
            CurrentRoles roles = GetRequestInfo().Roles;
            List<RoleAssignment> resultcoll;
            if (roles.IsAdminRole()) {
                resultcoll = entities.ToList();
            } else if (roles.IsTeamRole()) {
                // a team is only allowed to view role assignments that assigned in the same team
                List<RoleAssignment> teams = roles.GetMyTeams().ToList();
                // The caller's team assignments are turned into a list once, so the Any check in
                // _IsTeamAllowed does not call GetMyTeams again for each entity.
                resultcoll = entities.Where(e => _IsTeamAllowed(e, teams)).ToList();
            } else {
                CtrlHelper.ThrowForbiddenError("Non-Admin Not Authorized", AppStrings.PermissionDenied);
                // This assignment keeps resultcoll definitely assigned for the compiler, since the
                // throw happens inside another method.
                resultcoll = new List<RoleAssignment>();
            }
            // The logged count is taken after filtering, so it is the number of accounts actually
            // returned to this caller.
            Log.OData.InfoFormat("[{0}]: {1} Accounts.", IdentityName(), resultcoll.Count);

            return resultcoll;
        }

        /// <summary>
        /// Filters result for Get requests
        /// </summary>
        protected override bool FilterGetEntity(RoleAssignment account) {
            // A rejection by the base filter ends the check before any role logic runs.
            if (!base.FilterGetEntity(account)) { return false; }
            CurrentRoles roles = GetRequestInfo().Roles;
            if (roles.IsAdminRole()) { return true; }
            if (roles.IsTeamRole()) {
                // a team is only allowed to view role assignments that assigned in the same team
                var teams = roles.GetMyTeams().ToList();
                // This uses the same team rule as FilterGetEntities, so reading a single account
                // and reading a list give the same visibility.
                return _IsTeamAllowed(account, teams);
            }
            CtrlHelper.ThrowForbiddenError("Non-Admin Not Authorized", AppStrings.PermissionDenied);
            return false;
        }

        /// <summary>
        /// Checks if the calling user is eligible to view the account . Ideally, they should only be able to view/create accounts for their team.
        /// </summary>
        /// <param name="account">the account to check</param>
        /// <param name="myteamroles">role assignments of all the teams in which the calling user is a member</param>
        /// <returns>true if allowed, false otherwise</returns>
        private static bool _IsTeamAllowed(RoleAssignment account, IEnumerable<RoleAssignment> myteamroles) {
            // A team account is visible only if its ID equals the ID of one of the caller's own
            // team role assignments.
            if (WellKnownIDs.IsATEAMAccount(account)) {
                return myteamroles.Any(team => team.ID == account.ID);
            }
            // Operator and end-user accounts pass for any team-role caller, whatever their team.
            // Every other kind of account falls through to false.
            if (WellKnownIDs.IsAnOPERATORAccount(account) || WellKnownIDs.IsAnENDUSERAccount(account)) {
                return true;
            }
            return false;
        }

        protected override bool BeforeEntityUpdate(RoleAssignment Update, RoleAssignment OriginalEntity, Delta<RoleAssignment> Patch = null) {
            // Support for allowed actions is judged from the stored entity, but the action list
            // comes from the update, so a non-empty list on an unsupporting account is refused
            // before anything changes.
            if (!ModelHelper.SupportingAllowedActions(OriginalEntity) && !string.IsNullOrEmpty(Update.RT_IDLIST_ActionIDs)) {
                CtrlHelper.ThrowWebAPIError(
                    $"Error: This account does not accept allowed Actions '{Update.RT_IDLIST_ActionIDs}'!");
            }

            // Claim fields are trimmed with ?. so a null value stays null. For example, " S-1-5 "
            // becomes "S-1-5".
            Update.ClaimType = Update.ClaimType?.Trim();
            Update.ClaimValue = Update.ClaimValue?.Trim();
            Update.ClaimType2 = Update.ClaimType2?.Trim();
            Update.ClaimValue2 = Update.ClaimValue2?.Trim();
            // The base update runs after trimming, so it only ever sees the trimmed claim values.
            bool result = base.BeforeEntityUpdate(Update, OriginalEntity, Patch);

            return result; 
        }

        protected override void EntityUpdated(RoleAssignment Update, RoleAssignment updatedEntity, Delta<RoleAssignment> Patch = null) {
            // Actions are synced only when the patch actually changed the action-ID list. The list
            // string from the update is applied to the updated entity.
            if (HasValueChanged(Patch, RoleAssignment.SchemaProperties.RT_IDLIST_ActionIDs)) {
                string ids = Update.RT_IDLIST_ActionIDs;
                ODataHelper.GetIRoleMgr(_Context).SYNC_AssignActionsToAccount(updatedEntity, ids);
            }

            // With the Anyone scope, a claim name and domain have no meaning, so both are cleared
            // on the updated entity.
            if (updatedEntity.Scope == ClaimScope.Anyone) {
                updatedEntity.ClaimName = String.Empty;
                updatedEntity.Domain = String.Empty;
            }

            base.EntityUpdated(Update, updatedEntity, Patch);
        }

        protected override bool BeforeDeleteEntity(RoleAssignment account) {
            // Any ID at or below NullID is refused. The error message names the built-in Admin.
            if (account.ID <= VSR.Base.ModelData.WellKnownIDs.NullID) {
                CtrlHelper.ThrowForbiddenError("Can't delete built-in Admin", AppStrings.PermissionDenied);
            }
            return base.BeforeDeleteEntity(account);
        }

        protected override void EntityDeleted(RoleAssignment deletedEntity) {
            // handle team deletion scenarios
            if (WellKnownIDs.IsATEAMAccount(deletedEntity)) {
                // the team has been deleted - reset the owner of all its member accounts to account itself
                using (LockerFactory.GetMNLocker(MNRoleActionRestriction.Schema, System.Reflection.MethodBase.GetCurrentMethod().Name))
                { 
                    // This runs inside a lock on the MNRoleActionRestriction schema, keyed by this
                    // method's name, and only when the deleted account was a team.
                    ODataHelper.GetIRoleMgr(_Context).ResetTeamAccountOwnership(deletedEntity);
                }
            }
            // The base handler runs after the team cleanup, whether or not the account was a team.
            base.EntityDeleted(deletedEntity);
        }


        #region Actions

        /// <summary>
        /// Registers Actions for OData conventional routing
        /// </summary>
        internal new static int RegisterActions(ODataConventionModelBuilder modelBuilder) {
            // The returned count tells the caller how many actions this method registered, two
            // here.
            int cnt = 0;
            // Method : create an account for a role
            var pwdresetAction = modelBuilder.EntityType<RoleAssignment>().Collection.Action("CreateAccount");
            // CreateAccount is bound to the collection, so no key is needed. These parameter names
            // are the dictionary keys that CreateAccount reads.
            pwdresetAction.Parameter<long>("RoleID");
            pwdresetAction.Parameter<string>("DisplayName");
            pwdresetAction.Parameter<ClaimScope>("Scope");
            pwdresetAction.Parameter<string>("Domain");
            pwdresetAction.Parameter<string>("ClaimName");
            pwdresetAction.Parameter<string>("ClaimValue");
            pwdresetAction.Parameter<string>("ClaimType");
            pwdresetAction.Parameter<string>("ActionIDs");
            // The action is declared as returning a collection, which is why CreateAccount wraps
            // its single entity with AsQueryable.
            pwdresetAction.ReturnsCollectionFromEntitySet<RoleAssignment>("RoleAssignment");
            ++cnt;

            // ValidateClaimData is bound to a single entity, so its handler receives the entity
            // key from the URI.
            var valClaimsAction = modelBuilder.EntityType<RoleAssignment>().Action("ValidateClaimData");
            valClaimsAction.Parameter<string>("ClaimType");
            valClaimsAction.Parameter<string>("ClaimValue");
            valClaimsAction.Parameter<ClaimScope>("Scope");
            valClaimsAction.Parameter<string>("ClaimName");
            valClaimsAction.Parameter<string>("Domain");
            valClaimsAction.ReturnsCollectionFromEntitySet<RoleAssignment>("RoleAssignment");
            ++cnt;

            return cnt;
        }

        /// <summary>
        /// POST .../vsrsrv/dev/api/RoleAssignment/Com.JalteRix.VSR.Base.CreateAccount
        /// </summary>
        [HttpPost]
        public IHttpActionResult CreateAccount(ODataActionParameters parameters) {
            // Each value is read by name from the action parameters and cast to the type declared
            // in RegisterActions.
            long roleID = (long)parameters["RoleID"];
            string displayName = (string)parameters["DisplayName"];
            ClaimScope Scope = (ClaimScope)parameters["Scope"];
            string Domain = (string)parameters["Domain"];
            string ClaimName = (string)parameters["ClaimName"];
            string ClaimType = (string)parameters["ClaimType"];
            string ClaimValue = (string)parameters["ClaimValue"];
            // special parameters below
            string ActionIDs = parameters["ActionIDs"].ToString();

            Log.OData.InfoFormat("[{0}]: CreateAccount request '{1}' for claim '{2}', actions '{3}'...",
                IdentityName(), displayName, ClaimName, ActionIDs);
            // The lock, the duplicate check and the computed properties are all handled in
            // _CreateAccount.
            RoleAssignment entity = _CreateAccount(roleID, displayName, Scope, Domain, ClaimName, ClaimType, ClaimValue,
              ActionIDs);

            return Ok(ODataHelper.AsQueryable(entity));
        }


        private RoleAssignment _CreateAccount(long roleID, string _displayName, ClaimScope _scope,
            string _domain, string _claimName, string _claimType, string _claimValue, string _ids = "") {
            // The role is loaded before any lock is taken, and an unknown roleID ends the request
            // with a not-found error.
            var role = _Context.GetCtx().GetEntity<Role>(roleID);
            if (role == null) {
                CtrlHelper.ThrowNotFoundError($"No such role: {roleID.DbgString<Role>()}");
            }

            RoleAssignment entity;
            // The lock is keyed by this controller's schema and the method name, and it covers
            // both the creation and the duplicate-name check.
            using (LockerFactory.GetLocker(this.TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name))
            { 
                entity = ODataHelper.GetIRoleMgr(_Context).CreateAccount(role,
                    _displayName, _scope, _domain, _claimName, _claimType, _claimValue, _ids);
                // A null result from the role manager is reported as a name clash with an existing
                // RoleAssignment.
                if (entity == null) {
                    CtrlHelper.ThrowWebAPIError(
                        $"Error: RoleAssignment with a name like '{_displayName}' does already exist!");
                }
                // Computed properties are filled before the entity leaves the lock and is returned
                // to the client.
                entity.SetComputedProps();
            }

            return entity;
        }



        [HttpPost]
        public IHttpActionResult ValidateClaimData([FromODataUri] long key,
            ODataActionParameters parameters) {
            // A key equal to NullID means a claim for a new account is being checked, so there is
            // no template. Any other key loads the existing account to use as the template.
            RoleAssignment template = (key != VSR.Base.ModelData.WellKnownIDs.NullID)
                ? GetEntityOrThrow(key)
                : null;

            string ClaimType = (string)parameters["ClaimType"];
            string Value = (string)parameters["ClaimValue"];
            ClaimScope Scope = (ClaimScope)parameters["Scope"];
            string Domain = (string)parameters["Domain"];
            string Name = (string)parameters["ClaimName"];


            RoleAssignment result = _ValidateClaimData(template, Scope, Domain, ClaimType, Value, Name);
            return Ok(ODataHelper.AsQueryable(result));
        }

        /// <summary>
        /// Only does validation. Returns the constructed claim object
        /// </summary>
        /// <param name="template">optional template for an existing claim. Specify 'null' to use properties from provided parameters only.</param>
        private RoleAssignment _ValidateClaimData(RoleAssignment template, ClaimScope Scope, string Domain, string ClaimType, string Value, string Name) {
            // When there is a template, the new object starts as a copy of it, so fields other
            // than the five claim fields keep the template's values. Those five are overwritten
            // below.
            var claim = new RoleAssignment();
            if (template != null) {
                BaseEntity.CopyData(claim, template);
            }

            string parStr = "";
            // parStr is used only for logging. For example, Domain scope with Domain "corp" and
            // Name "bob" gives "corp\bob", and Local scope gives just "bob".
            switch (Scope) {
                case ClaimScope.Anyone:
                    break;
                case ClaimScope.Local:
                    parStr = $"{Name}";
                    break;
                case ClaimScope.Domain:
                    parStr = $"{Domain}\\{Name}";
                    break;
                default:
                    Log.OData.DbgAssertFormat("Invalid claims scope: {0}", Scope.ToString());
                    // An unknown scope value triggers a debug assertion and a Web API error, so no
                    // claim is checked with an invalid scope.
                    CtrlHelper.ThrowWebAPIError($"Invalid claims scope: {Scope.ToString()}");
                    break;
            }

            if (template != null) {
                Log.OData.InfoFormat("[{0}]: ValidateClaimData request for {1}: parameters: {2}", IdentityName(),
                template.ToStringD(), parStr);
            }
            else {
                Log.OData.InfoFormat("[{0}]: Creation ValidateClaimData request: parameters: {1}", IdentityName(), parStr);
            }

            claim.Scope = Scope;
            claim.ClaimType = ClaimType;
            claim.ClaimValue = Value;
            claim.Domain = Domain;
            claim.ClaimName = Name;

            using (LockerFactory.GetLocker(this.TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name))
            { 
                // CheckClaimsData signals a valid claim with a null or empty string. Any other
                // text is passed to the client as the error message.
                string res = ODataHelper.GetIRoleMgr(_Context).CheckClaimsData(claim);
                if (!String.IsNullOrEmpty(res)) {
                    CtrlHelper.ThrowWebAPIError(res);
                }
            }

            // The claim is only returned, never stored, so the client can check data before
            // creating or updating an account.
            return claim;
        }




        private static ClaimScope _ParseClaimScope(string name, string input) {
            // If the input is null or empty, the result stays at Anyone.
            ClaimScope result = ClaimScope.Anyone;
            if (String.IsNullOrEmpty(input)) {
                result = ClaimScope.Anyone; // use the lowest scope as default
            }
            else {
                int numberInput;
                // Numeric text is tried first and cast directly, so "1" becomes (ClaimScope)1.
                // Otherwise the input is parsed as an enum name, and a failure raises an error
                // that names the parameter.
                if (int.TryParse(input, out numberInput)) {
                    result = (ClaimScope)numberInput;
                }
                else if (!Enum.TryParse(input, out result)) {
                    CtrlHelper.ThrowWebAPIError(
                        $"Error resolving '{name}' ClaimScope value from input: {input}");
                }
            }
            return result;
        }
        #endregion // Actions


        /// <summary>
        /// This schema is the key for the locks taken in _CreateAccount and _ValidateClaimData.
        /// </summary>
        public override EntitySchema TypeSchema {
            get { return RoleAssignment.Schema; }
        }
        public RoleAssignmentController(IEntitiesHandler handler)
            : base(handler) {

            // initialize other things
            this.Initialize_RoleAssignmentController();
        }
        /// <summary>
        /// Initializes this instance.
        /// </summary>
        private void Initialize_RoleAssignmentController() {
            this.IsPolicyReadOnly = false;
        }


        #region Navigation Properties

        /// <summary>
        /// GET .../VSROSR/dev/api/RoleAssignments(XX)/Role
        /// </summary>
        [EnableQuery]
        public Role GetRole([FromODataUri] long key) {
            // The parent account is loaded first, which throws if the key is unknown, and then the
            // related Role is fetched from it.
            Role entity = GetEntityOrThrow(key).GetRole();

            // IMPOTRANT: check if the client is allowed to read this entity
            // if not -> will throw an exception if crippled
            this.CheckReadOrThrow(entity);

            // Computed properties are filled only after the read check passes.
            entity.SetComputedProps();
            return entity;
        } // method


        /// <summary>
        /// GET .../VSROSR/dev/api/RoleAssignments(XX)/IConnectInstances
        /// </summary>
        /// <remarks>
        /// IMPORTANT: leave the 'key' of type long, to allow for the convention-based OData routing to take effect !
        /// The CheckReadOrThrow call in this function determines which role the caller is accessing, and authorize them only to the role to which they are allotted. 
        /// </remarks>
        [EnableQuery]
        public IQueryable<IConnectInstance> GetIConnectInstances([FromODataUri] long key) {
            // The read check covers the whole set of instances before computed properties are
            // filled and the set is returned as a query that EnableQuery can further filter.
            IEnumerable<IConnectInstance> instances = GetEntityOrThrow(key).GetIConnectInstances();
            this.CheckReadOrThrow(instances);
            instances.SetComputedProps();
            return instances.AsQueryable();
        }
        #endregion // Navigation Properties


    }
}
