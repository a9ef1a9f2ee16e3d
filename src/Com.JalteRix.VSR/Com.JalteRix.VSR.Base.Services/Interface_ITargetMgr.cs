/*
 * Declares the target service contract: three create calls share display name, owner ID, comment
 * and tag-name inputs, and only the plain target also takes a computer name.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using System.Collections.Generic;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service Interface
    /// </summary>
    public interface ITargetMgr {

        Target CreateTarget(RequestInfo reqInfo, string DisplayName, long OwnerID, string ComputerName, string Comment, IEnumerable<string> TagNames);

        IEnumerable<EntityInfo> GetUsedBy(RequestInfo reqInfo, TargetItem entity);

        bool ValidatePort(TargetConnection target);

        TargetContainer CreateTargetContainer(RequestInfo reqInfo, string DisplayName, long OwnerID, string Comment, IEnumerable<string> TagNames);

        /// <summary>
        /// Container membership is passed as one ID-list string rather than a collection, and the
        /// outcome is reported only as a boolean.
        /// </summary>
        bool ChangeContainerTargets(RequestInfo reqInfo, TargetContainer me, string IDLIST_Targets);

        TargetO365 CreateTargetO365(RequestInfo reqInfo, string DisplayName, long OwnerID, string Comment, IEnumerable<string> TagNames);
    }
}
