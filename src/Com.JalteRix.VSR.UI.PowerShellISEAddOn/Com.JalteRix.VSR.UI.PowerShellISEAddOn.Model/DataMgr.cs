/*
 * Client-side cache that the REST client fills and the UI reads. Script metadata and downloaded
 * script bytes are both keyed by script ID. It also holds the current user's identity and owner
 * IDs, the IDs of recent uploads, tags and teams.
 */
using System.Collections.Generic;
using Com.JalteRix.VSR.UI.ClientModel;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.Model
{
    public class DataMgr : IScriptDataMgr<PSScript>
    {
        #region Properties

        public Dictionary<long, PSScript> Values { get; set; }
        public Dictionary<long, byte[]> Content { get; set; }
        public string CurrentUser { get; set; }
        public string CurrentUserAccounts { get; set; }
        public long CurrentUserRoleID { get; set; }
        public List<long> CurrentUserOwnerIDs { get; set; }
        public List<long> LastUploads { get; set; }
        public List<TagItem> TagItems { get; set; }
        public List<RoleAssignment> AdminTeams { get; set; }
        #endregion

        #region Constructor

        /// <summary>
        /// Only the collections are created here, so CurrentUser, CurrentUserAccounts and
        /// CurrentUserOwnerIDs stay null until something assigns them.
        /// </summary>
        public DataMgr()
        {
            Values = new Dictionary<long, PSScript>();
            Content = new Dictionary<long, byte[]>();
            LastUploads = new List<long>();
            TagItems = new List<TagItem>();
            AdminTeams = new List<RoleAssignment>();
        }

        #endregion
    }
}
