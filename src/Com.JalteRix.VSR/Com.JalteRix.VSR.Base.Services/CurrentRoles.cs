/*
 * Declares the requester's identity and role view used for authorization checks. It covers how and
 * by whom a request was made, the requester's role and account assignments, and tests for each
 * role kind. It also checks or filters entities by whether their owning team is visible to the
 * requester.
 */
using System.Collections.Generic;

using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    public interface CurrentRoles
    {
        CurrentRoles EndUserRestricted();

        string AuthSource { get; }

        string ReqAuth { get; }

        string Requestor { get; }

        string IdentityName { get; }

        List<RoleAssignment> Accounts { get; }

        bool IsValid();

        string AccountNames { get; }

        IEnumerable<RoleAssignment> GetMyTeams();

        string[] AllowedRoles { get; }

        bool IsInAllowedRole(string allowRole);

        string RoleName { get; }

        long RoleID { get; }

        bool IsTheBuiltinAdmin();

        bool IsAdminRole();

        bool IsOperatorRole();

        bool IsTeamRole();

        bool IsEndUserRole();

        bool IsInOwningTeamOf(Com.JalteRix.Util.Entities.Framework.BaseOwnedEntity entity);

        bool IsOwnerVisible(Com.JalteRix.Util.Entities.Framework.BaseOwnedEntity entity);

        /// <summary>
        /// Accepts any BaseEntity subtype, which is wider than the BaseOwnedEntity taken by the
        /// single-entity checks above.
        /// </summary>
        IEnumerable<EntityType> FilterOwnerVisible<EntityType>(IEnumerable<EntityType> entities) where EntityType : Com.JalteRix.Util.Entities.Framework.BaseEntity;
    }
}
