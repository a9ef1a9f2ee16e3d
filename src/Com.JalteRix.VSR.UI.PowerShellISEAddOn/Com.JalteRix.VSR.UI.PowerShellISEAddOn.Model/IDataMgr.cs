/*
 * Declares the data store contract for entities derived from BaseEntity: entities keyed by long
 * ID, plus the current user's identity, roles, owners, uploads, tags and admin teams.
 */
using System.Collections.Generic;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.Model
{
    public interface IDataMgr<T> where T : BaseEntity
    {
        Dictionary<long, T> Values { get; set; }
        string CurrentUser { get; set; }
        string CurrentUserAccounts { get; set; }
        long CurrentUserRoleID { get; set; }
        List<long> CurrentUserOwnerIDs { get; set; }

        List<long> LastUploads { get; set; }
        List<TagItem> TagItems { get; set; }
        List<RoleAssignment> AdminTeams { get; set; }
    }

    public interface IScriptDataMgr<U> : IDataMgr<U> where U : BaseEntity
    {
        /// <summary>
        /// The script variant adds raw byte content, keyed by long.
        /// </summary>
        Dictionary<long, byte[]> Content { get; set; }
    }
}
