/*
 * Builds a requestor's effective permissions from a list of role assignments and answers
 * visibility questions against them. The constructor stores the identity fields and hands the
 * assignments to _AddRoles, which collects their roles in a SparseArray, ORs every boolean data
 * property of those roles into one merged Role, and picks a single role ID by precedence.
 * IsAdminRole and the other role checks read that merged ID, while action checks look at each
 * account on its own. FilterOwnerVisible drops entities the requestor may not see, then trims
 * result counts for operators and end users.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.VSR.Base.Services
{
    public class CurrentRolesImpl : CurrentRoles
    {
        private readonly string _requestor;
        private readonly string _auth;
        private readonly int _maxOpReports;
        private readonly int _maxEUActions;

        public CurrentRolesImpl(
            string requestor,
            string auth,
            List<RoleAssignment> assms,
            string authSource,
            int maxOpReports,
            int maxEUActions)
        {
            _requestor = requestor;
            _auth = auth;
            AuthSource = authSource;
            _maxOpReports = maxOpReports;
            _maxEUActions = maxEUActions;
			Accounts = new List<RoleAssignment>();
			_Roles = new SparseArray<Role>(null, true);
            // These defaults remain when assms is null or empty: RoleName stays "no-role",
            // AllowedRoles stays empty and IsValid returns false.
            _MyRoleKind = new Role { DisplayName = "no-role" };
            AllowedRoles = new String[] { };
			_AddRoles(assms);
        }

        public CurrentRoles EndUserRestricted()
        {
            // The new instance re-merges roles from the end-user accounts alone. If there are
            // none, it has no role and IsValid is false.
            var accounts = Accounts.Where((acc) => { return acc.IsAnENDUSERAccount(); }).ToList();
            return new CurrentRolesImpl(_requestor + "(SelfService)", _auth, accounts,
                "SelfService(" + AuthSource + ")", _maxOpReports, _maxEUActions);
        }

		/******************************* Basic Requestor Info ***************************/

		public string AuthSource { get; private set; }
        public string ReqAuth { get { return _auth; } }
        public string Requestor { get { return _requestor; } }
        public string IdentityName { get { return _requestor + "(" + _auth + ")"; } }
		public List<RoleAssignment> Accounts { get; private set; }

		public bool IsValid() { return Accounts.Count > 0; }

        public String AccountNames { get { return IDList.DisplayList(Accounts); } }

        public IEnumerable<RoleAssignment> GetMyTeams()
		{
			// The list is empty unless the merged role resolved to team, so a requestor who also
			// holds an admin account gets no teams here, because admin wins the precedence.
			if ( !IsTeamRole() )
			{
				return new List<RoleAssignment>();
			}
            return Accounts.Where((account) => { return account.IsATEAMAccount(); });
        }

        // Intersect this with allowedActions on user, to get visible actions
        public String[] AllowedRoles { get; private set; }
		public bool IsInAllowedRole(String allowRole)
		{
			// The match ignores case, so "Admin" matches "admin".
			return AllowedRoles.Any((s) => { return String.Compare(s, allowRole, StringComparison.OrdinalIgnoreCase) == 0; });
		}

		private SparseArray<Role> _Roles { get; set; }
        public String RoleName { get { return _MyRoleKind?.DisplayName ?? "no-role"; } }
        public long RoleID { get { return _MyRoleKind?.ID ?? WellKnownIDs.NullID; } }

        public bool IsTheBuiltinAdmin()
        {
            return Accounts.Any((a) => { return a.IsTheADMINAccount(); });
        }
        public bool IsAdminRole()       { return RoleID == WellKnownIDs.ID_ROLE_ADMIN; }
        public bool IsOperatorRole()    { return RoleID == WellKnownIDs.ID_ROLE_OPERATOR; }
        public bool IsTeamRole()        { return RoleID == WellKnownIDs.ID_ROLE_TEAM; }
        public bool IsEndUserRole()     { return RoleID == WellKnownIDs.ID_ROLE_ENDUSER; }

        private bool _IsAllowedAction(ActionContextItem action)
        {
            return Accounts.Any((account) => { return _IsAllowedAction(account, action); });
        }

        private static bool _IsAllowedAction(RoleAssignment account, ActionContextItem action)
        {
            // An account grants the action only if it supports allowed actions and its role's
            // action list contains this action.
            return account.SupportingAllowedActions() && account.GetMNRoleActions().Contains(action);
        }

		/// <summary>
		/// This works per account, independent of the merged role. Admin accounts see everything.
		/// Team accounts see non-private actions when allowTeamPublic is set, actions they own, and
		/// granted ones. Operator and end-user accounts need an explicit grant. Any other role logs
		/// a debug assertion and hides the action.
		/// </summary>
		public static bool IsActionVisible(RoleAssignment account, ActionContextItem action, bool allowTeamPublic = false)
		{
			if (account.IsAnADMINAccount())
			{
				return true;
			}
			if (account.IsATEAMAccount())
			{
				if (allowTeamPublic && !action.IsOwnedPrivate())
				{
					return true;
				}
				if (account.IsOwner(action))
				{
					return true;
				}
				return _IsAllowedAction(account, action);
			}
			if (account.IsAnOPERATORAccount() || account.IsAnENDUSERAccount())
			{
				return _IsAllowedAction(account, action);
			}
			Log.ASR.DbgAssertFormat("Unexpected Role '{0}' in IsActionVisible: {1}", account.Role.DisplayName, account.ToStringD());
			return false;
		}

		/******************************** Visibility *********************************/

		private bool _IsJobControlAllowed(JobControl entity)
		{
			if (IsAdminRole())
			{
				return true;
			}
			// A team member sees a job control whose query or context is owned by one of their
			// teams; otherwise they fall through to the same owner-name check as everyone else.
			if (IsTeamRole())
			{
				var rp = entity.MyContext;
				var qr = entity.MyQuery;
				if (qr != null && IsInOwningTeamOf(qr))
				{
					return true;
				}
				if (rp != null && IsInOwningTeamOf(rp))
				{
					return true;
				}
			}
			// The owner name is compared with the requestor while ignoring case.
			if (!_requestor.Equals(entity.Owner, StringComparison.OrdinalIgnoreCase))
			{
				return false;
			}
			return true;
		}

        public bool IsInOwningTeamOf(BaseOwnedEntity entity)
        {
            // A null entity counts as inside the requestor's team, as does anything for an admin.
            if ( IsAdminRole() || entity == null )
            {
                return true;
            }
			if ( !IsTeamRole() )
			{
				return false;
			}
			return GetMyTeams().HasSuchOwner(entity);
        }

        public bool IsOwnerVisible(BaseOwnedEntity entity)
        {
            if (entity == null)
            {
                return false;
            }
            if (IsAdminRole())
            {
                return true;
            }
			// Job controls use their own rule and skip the public and team checks below.
			if (entity is JobControl)
			{
				return _IsJobControlAllowed(entity as JobControl);
			}
			if (IsTeamRole())
            {
				if (entity.IsPublicEntity())
				{
					return true;
				}
				if (IsInOwningTeamOf(entity))
				{
					return true;
				}
            }
			// Any other action item is visible if any one of the requestor's accounts is granted
			// it, whatever the merged role is.
			if ( (entity is ActionContextItem)
					&& _IsAllowedAction(entity as ActionContextItem) )
			{
				return true;
			}
			return false;
		}

		public IEnumerable<EntityType> FilterOwnerVisible<EntityType>(IEnumerable<EntityType> entities)
            where EntityType : BaseEntity
        {
            // Null entries are dropped, and entities that are not owned entities pass without any
            // check.
            var res = entities.Where((entity) => { return entity != null && ( !(entity is BaseOwnedEntity) || IsOwnerVisible(entity as BaseOwnedEntity) ); } ).ToList();
			res = _Limit(res);
            return res;
        }

		private List<EntityType> _Limit<EntityType>(List<EntityType> entities)
			where EntityType: BaseEntity
		{
			if (entities.Count == 0)
			{
				return entities;
			}
			// The first item's type chooses the limit for the whole list.
			var item = entities.FirstOrDefault();
			if (item is JobControl && IsOperatorRole())
			{
				// let's keep the most recent, not the oldest
				entities.Reverse();
				return entities.Take(_maxOpReports).ToList();
			}
			if (item is ActionContextItem && IsEndUserRole())
			{
				return entities.Take(_maxEUActions).ToList();
			}
			return entities;
		}

        // merging roles
		private Role _MyRoleKind { get; set; }

		private static bool _CheckRoles(long id, IEnumerable<Role> roles)
        {
            return IDList.ToIDs(roles).ContainsID(id);
        }

		private void _AddRoles(List<RoleAssignment> accounts)
		{
			if ( accounts != null && accounts.Count > 0 )
			{
				Accounts.AddRange(accounts);

				var roles = accounts.Select((a) => { return a.GetRole(); });
				_Roles.TryAdd(roles, false);
				// The merge uses every role collected in _Roles so far, not only those from this
				// call.
				roles = _Roles.Values;

				_MyRoleKind = _MergeRoles(roles);
				AllowedRoles = _MyRoleKind.GetRoleStrings();
			}
		}

        private static Role _MergeRoles(IEnumerable<Role> roles)
		{
            var res = new Role();
            var roleId = _MergeRoles(res, roles);
            res.ID = roleId;
            // DisplayName lists all merged roles inside brackets, whatever ID was picked.
            res.DisplayName = "[" + IDList.DisplayList(roles) + "]";
            return res;
        }

        private static long _MergeRoles(Role myRole, IEnumerable<Role> roles)
        {
            foreach (var role in roles)
            {
                _MergeRole(myRole, role);
            }
            // Precedence is admin, team, operator, end user. For example, operator plus team gives
            // the team ID. With no known role the result is NullID, so every Is*Role check returns
            // false.
            if (_CheckRoles(WellKnownIDs.ID_ROLE_ADMIN, roles))
            {
                return WellKnownIDs.ID_ROLE_ADMIN;
            }
            if (_CheckRoles(WellKnownIDs.ID_ROLE_TEAM, roles))
            {
                return WellKnownIDs.ID_ROLE_TEAM;
            }
            if (_CheckRoles(WellKnownIDs.ID_ROLE_OPERATOR, roles))
            {
                return WellKnownIDs.ID_ROLE_OPERATOR;
            }
            if (_CheckRoles(WellKnownIDs.ID_ROLE_ENDUSER, roles))
            {
                return WellKnownIDs.ID_ROLE_ENDUSER;
            }
            return WellKnownIDs.NullID;
        }

        /// <summary>
        /// This ORs flags together: a boolean property true in any role becomes true in the merged
        /// role, and a false never clears it. Non-boolean properties keep the values of the freshly
        /// created Role.
        /// </summary>
        private static void _MergeRole(Role myRole, Role other)
        {
            // turn on in new role
            foreach (var dProp in Role.Schema.DataProperties)
            {
                bool tmp = false;
                if (dProp.ClrType == typeof(bool))
                {
                    // For a non-boolean property tmp stays false, so nothing is set.
                    dProp.GetData(other, out tmp);
                }
                if (tmp)
                {
                    dProp.SetData(myRole, true);
                }
            }
        }
	}
}
