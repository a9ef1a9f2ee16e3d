using System.Collections.Generic;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// Service Interface
    /// </summary>
    public interface ISelectionMgr
    {
        /// <summary>
        /// Create Selection of a certain type. This selection will have the <see cref="ISelection.Content"/> 
        /// and <see cref="ISelection.Schema"/> fields empty.
        /// </summary>
        ISelection CreateSelection(RequestInfo reqInfo, string type, string DisplayName, long ownerID, string Comment, string TagNames);
        /// <summary>
        /// Run a selection, passing in a within-memory selection intance
        /// </summary>
        /// <param name="reqInfo"></param>
        /// <param name="me"></param>
        /// <param name="inputs">Supplied CSV values to be "union" added to the selection</param>
        /// <param name="names">Headers for the supplied CSV data</param>
        /// <param name="filter">forwarded to BuildResult function in target entity</param>
        /// <param name="verbose"></param>
        QueryResult RunSelection(RequestInfo reqInfo, ISelection me, string[] inputs, string[] names, string filter, bool verbose);

        /// <summary>
        /// Receives both the proposed update and the original query so the two can be compared; the
        /// bool is the only outcome reported back to the caller.
        /// </summary>
        bool BeforeChange(RequestInfo ReqInfo, SelectionQuery Update, SelectionQuery OriginalEntity);

        /// <summary>
        /// Notify pub-sub topic about selection changes. This will filter target topics (e.g. if a selection change f
        /// requires rescanning of a target, this subscribes wont be notified).
        /// </summary>
        /// <param name="sel">The changed selection</param>
        /// <param name="force">Whether to notifiy subscribers even if the new selection resultset is the same</param>
        void NotifySelectionChanged(ISelection sel, bool force);

        /// <summary>
        /// Notify pub-sub topic that selection is used in some other operation
        /// This will NOT filter recipients.
        /// </summary>
        /// <param name="sel">The changed selection</param>
        void NotifySelectionUsed(ISelection sel);

        /// <summary>
        /// Same shape as GetUsedBy on ISystem, ITargetMgr and IUserCredsMgr, differing only in the
        /// entity type; keep these signatures aligned when one changes.
        /// </summary>
        IEnumerable<EntityInfo> GetUsedBy(RequestInfo reqInfo, ISelection entity);
    }
}
