/*
 * Serves SelectionList entities over OData using the same hooks as SelectionChoice: built-in lists
 * cannot be deleted, tag IDs are validated before any update, and saved changes notify the
 * selection managers. Parameter query references are exposed as a queryable navigation.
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
    /// Manages SelectionList derived from ISelection.
    /// </summary>
    [AllowRole(Roles = "SelectionEditor")]
    public class SelectionListController : AuthorizedController<SelectionList>
    {
        protected override bool BeforeDeleteEntity(SelectionList entity)
        {
            // The shared check refuses built-in lists, those with ID at or below NullID.
            return ISelectionController.IsDeletePossible(entity);
        }

        protected override bool BeforeEntityUpdate(SelectionList Update, SelectionList OriginalEntity, Delta<SelectionList> Patch = null)
        {
            // Tag IDs are normalized in place; no further condition can block the update.
            ISelectionController.ValidateChange(_Context, Update);
            return true;
        }
        protected override void EntityUpdated(SelectionList Update, SelectionList updatedEntity, Delta<SelectionList> Patch = null)
        {
            base.EntityUpdated(Update, updatedEntity, Patch);
            // The base hook runs first, then the managers are told of the change without forcing a
            // refresh.
            ISelectionController.NotifyChange(_Context, updatedEntity);
        }

        public override EntitySchema TypeSchema
        {
            get { return SelectionList.Schema; }
        }

        public SelectionListController(IEntitiesHandler handler) :
            base(handler)
        {
            Initialize_SelectionListController();
        }

        private void Initialize_SelectionListController()
        {
            IsPolicyReadOnly = false;
            // Lists are writable, but only by their owners.
            IsPolicyOwnerOnly = true;
        }

        [EnableQuery]
        public IQueryable<ParamQueryRef> GetParamQueryRefs([FromODataUri] long key)
        {
            // The read check covers the related items before their computed properties are filled
            // and returned for OData querying.
            var entity = GetEntityOrThrow(key);
            var items = (entity as ISelection).GetParamQueryRefs();
            CheckReadOrThrow(items, null);
            BaseEntity.SetComputedProps(items);
            return items.AsQueryable();
        }
    }
}
