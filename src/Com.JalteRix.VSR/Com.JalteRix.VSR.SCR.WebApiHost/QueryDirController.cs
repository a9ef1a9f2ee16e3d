/*
 * Serves QueryDir entities over OData and adds SelectionQuery handling to the shared ISelection
 * hooks. An update first has its tags validated, then the selection manager's BeforeChange decides
 * whether it proceeds. After saving, listeners are notified, and a cached result is forced to
 * refresh when the patch touched MyUserCredential_ID.
 */
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.Framework;
using Microsoft.AspNet.OData;
using System.Linq;
using Com.JalteRix.VSR.Base.Services;
using System.Web.Http;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    /// <summary>
    /// Manages QueryDir.
    /// </summary>
    [AllowRole(Roles = "SelectionEditor")]
    public class QueryDirController : AuthorizedController<QueryDir>
    {
        protected override bool BeforeDeleteEntity(QueryDir entity)
        {
            // Built-in entries, with ID at or below NullID, are rejected by the shared check.
            return ISelectionController.IsDeletePossible(entity);
        }

        /// <summary>
        /// QueryDir is accepted where SelectionQuery is required, so the casts below hand the
        /// manager both the new and the original state.
        /// </summary>
        protected override bool BeforeEntityUpdate(QueryDir Update, QueryDir OriginalEntity, Delta<QueryDir> Patch = null)
        {
            var RequestInfo = GetRequestInfo();
            // Tag IDs are normalized before BeforeChange sees the update.
            ISelectionController.ValidateChange(_Context, Update);
            var deep = ODataHelper.GetISelectionMgr(_Context)
                .BeforeChange(RequestInfo, Update as SelectionQuery, OriginalEntity as SelectionQuery);
            // The manager's answer decides whether the update goes ahead, unlike the other
            // selection controllers, which always return true.
            return deep;
        }
        protected override void EntityUpdated(QueryDir Update, QueryDir updatedEntity, Delta<QueryDir> Patch = null)
        {
            base.EntityUpdated(Update, updatedEntity, Patch);
            // Force is true only when the client's patch changed MyUserCredential_ID.
            var force = ISelectionController.DetectForce(Patch);
            ISelectionController.NotifyChange(_Context, updatedEntity, force);
        }

        public override EntitySchema TypeSchema
        {
            get { return QueryDir.Schema; }
        }

        public QueryDirController(IEntitiesHandler handler) :
            base(handler)
        {
            Initialize_QueryDirController();
        }
        private void Initialize_QueryDirController()
        {
            IsPolicyReadOnly = false;
            // Write access is allowed, but only on entities the caller owns.
            IsPolicyOwnerOnly = true;
        }

        [EnableQuery]
        public UserCredentials GetMyUserCredential([FromODataUri] long key)
        {
            // Each navigation getter below resolves the key, casts to the type that exposes the
            // relation, runs the read check, then fills computed properties before returning.
            var entity = GetEntityOrThrow(key);
            var item = (entity as SelectionQuery).GetMyUserCredential();
            CheckReadOrThrow(item, null);
            BaseEntity.SetComputedProps(item);
            return item;
        }

        [EnableQuery]
        public TargetItem GetMyTargetItem([FromODataUri] long key)
        {
            var entity = GetEntityOrThrow(key);
            var item = (entity as SelectionQuery).GetMyTargetItem();
            CheckReadOrThrow(item, null);
            BaseEntity.SetComputedProps(item);
            return item;
        }

        [EnableQuery]
        public IQueryable<JobControl> GetMyJobControls([FromODataUri] long key)
        {
            var entity = GetEntityOrThrow(key);
            var items = (entity as SelectionQuery).GetMyJobControls();
            CheckReadOrThrow(items, null);
            BaseEntity.SetComputedProps(items);
            return items.AsQueryable();
        }

        [EnableQuery]
        public IQueryable<ParamQueryRef> GetParamQueryRefs([FromODataUri] long key)
        {
            var entity = GetEntityOrThrow(key);
            var items = (entity as ISelection).GetParamQueryRefs();
            CheckReadOrThrow(items, null);
            BaseEntity.SetComputedProps(items);
            return items.AsQueryable();
        }
    }
}
