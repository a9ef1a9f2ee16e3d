/*
 * Serves SelectionChoice entities over OData and routes delete and update hooks through the shared
 * ISelectionController helpers. An update is always allowed once its tag IDs are validated, and
 * every saved change notifies the selection managers without forcing a result refresh. The
 * navigation getters expose related action contexts and parameter query references.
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
    /// Manages SelectionChoice.
    /// </summary>
    [AllowRole(Roles = "SelectionEditor")]
    public class SelectionChoiceController : AuthorizedController<SelectionChoice>
    {
        protected override bool BeforeDeleteEntity(SelectionChoice entity)
        {
            // Built-in choices, with ID at or below WellKnownIDs.NullID, cannot be deleted.
            return ISelectionController.IsDeletePossible(entity);
        }

        protected override bool BeforeEntityUpdate(SelectionChoice Update, SelectionChoice OriginalEntity, Delta<SelectionChoice> Patch = null)
        {
            // The tag list on the update is replaced by its validated form; the update is then
            // accepted without further checks.
            ISelectionController.ValidateChange(_Context, Update);
            return true;
        }
        protected override void EntityUpdated(SelectionChoice Update, SelectionChoice updatedEntity, Delta<SelectionChoice> Patch = null)
        {
            base.EntityUpdated(Update, updatedEntity, Patch);
            // Notification uses the default force of false, since a choice has no credential link
            // to detect.
            ISelectionController.NotifyChange(_Context, updatedEntity);
        }

        public override EntitySchema TypeSchema
        {
            get { return SelectionChoice.Schema; }
        }

        public SelectionChoiceController(IEntitiesHandler handler) :
            base(handler)
        {
            Initialize_SelectionChoiceController();
        }
        private void Initialize_SelectionChoiceController()
        {
            IsPolicyReadOnly = false;
            // Editing is allowed, limited to entities the caller owns.
            IsPolicyOwnerOnly = true;
        }

        [EnableQuery]
        public IQueryable<ActionContext> GetMyActionContexts([FromODataUri] long key)
        {
            // The read check runs on the related action contexts before their computed properties
            // are set.
            var entity = GetEntityOrThrow(key);
            var items = (entity as SelectionChoice).GetMyActionContexts();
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
