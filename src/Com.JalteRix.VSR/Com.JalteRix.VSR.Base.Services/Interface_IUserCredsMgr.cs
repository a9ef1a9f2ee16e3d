using System.Collections.Generic;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service Interface
    /// </summary>
    public interface IUserCredsMgr {
        /// <summary>
        /// Create User Credentials. Touch CredMgmt Store, verify passed in credentils work.
        /// Append given tags to the UserCreds object and save it to the database
        /// </summary>
        /// <param name="displayName">Entity Display Name</param>
        /// <returns>Fully populated Entity, with new DBId assigned.</returns>
        UserCredentials Create(RequestInfo reqInfo, string displayName, long OwnerID, string userName, string domain, string credMgrKey, string password, string tagIds);

        IEnumerable<EntityInfo> GetUsedBy(RequestInfo reqInfo, UserCredentials entity);

        bool DeleteInCredsStore(UserCredentials entity);

        /// <summary>
        /// Both the updated and the original entity are passed in; the bool result is the only
        /// outcome this contract reports.
        /// </summary>
        bool UpdateInCredsStore(UserCredentials updateEntity, UserCredentials originalEntity);
    }
}
