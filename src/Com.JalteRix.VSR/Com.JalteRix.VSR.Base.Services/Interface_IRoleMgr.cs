using System.Collections.Generic;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service: Role Manager Interface.
    /// </summary>
    public interface IRoleMgr
    {
        /// <summary>
        /// Create a new role assignment. If assignment already exists return RoleAssignment that exists. 
        /// If the role is Actor, claimname and claimusage provided will be applied to the role assignment.
        /// Assignments in which both claimname and claimusage are empty will not be added.
        /// There can be only one assignment per claimusage
        /// </summary>
        /// <param name="role">Contains Role to assign: Admin, Auditor, Reader, or Actor</param>
        /// <param name="displayName">Label for this role assignment. If empty will be set to ObjectID</param>
        /// <param name="claimScope">How ClaimName is used for identifying this assignment.
        /// Three values:
        ///  - "User": The user identified by the ClaimName is assigned to this RoleAssignment
        ///  - "Group": The group identified by ClaimName's object id in the users AD
        ///  - "Custom Claim": The claimsType and claimsValue which can be found any where in the claims
        ///  user presents</param>
        /// <param name="domain">Allows to configure the search of accounts to a specific domain,
        /// that could be different than the claims domain. If empty, the account will be search in the claims domain</param>
        /// <param name="claimName">This value identifies the account. It could be an UPN (User Principal Name),
        /// an object Guid or SAM account</param>
        /// <param name="claimsType">If ClaimScope is "Custom Claim", the claimsType is a guid,
        /// either printed with / or -, ex: f03296a0-f5ff-42f8-8cc7-9733dabf6fcf
        /// representing the ObjectId where the Claim is stored in AD</param>
        /// <param name="claimsValue">If ClaimScope is "Custom Claim", the claimsValue is a string contained in the
        /// ClaimsType or "PropertyName" (identifier in the AD)</param>
        RoleAssignment CreateAccount(Role role, string displayName, ClaimScope claimScope, string domain,
            string claimName, string claimsType, string claimsValue, string IDLIST_ActionIDs);

        /// <summary>
        /// The result is an int, not a bool, so callers get a number back rather than a plain pass
        /// or fail for the ownership reset.
        /// </summary>
        int ResetTeamAccountOwnership(RoleAssignment account);

        /// <summary>
        /// The outcome of the check is returned as a string, not a bool, so callers have to read
        /// the text to decide what to do.
        /// </summary>
        string CheckClaimsData(RoleAssignment account);

        /// <summary>
        /// Set the actions that a role assignment can have access to. 
        /// This function needs to be Synchronized since the IDLIST_ActionIDs are
        /// being set from two different places leading to a possible corruption.
        /// </summary>
        /// <param name="account">Role assignment to assign actions to</param>
        /// <param name="actionIDs">Comma separated-list of Action IDs to assign to the RoleAssignment</param>
        RoleAssignment SYNC_AssignActionsToAccount(RoleAssignment account, string actionIDs);

        /// <summary>
        /// Set the assigned accounts to an action. It creates new RoleAssignments when it doesn't exist.
        /// Remove account if it exists in old assignment.
        /// </summary>
        /// <param name="action">The action to set accounts to</param>
        /// <param name="accounts">RoleAssignments to set to the action</param>
        IEnumerable<RoleAssignment> SYNC_SetAssignedAccountsToAction(ActionContextItem action, IEnumerable<RoleAssignment> accounts);
    }
}
