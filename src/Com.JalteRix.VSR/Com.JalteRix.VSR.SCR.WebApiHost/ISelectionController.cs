/*
 * Serves the OData endpoint for ISelection entities and holds static helpers that the QueryDir,
 * SelectionChoice and SelectionList controllers call from their delete and update hooks.
 * RegisterActions declares four OData actions on the model builder, and the controller methods of
 * the same names handle them at request time. Each handler reads its parameters, resolves the
 * bound entity by key where there is one, and hands the work to the selection manager or system
 * service that ODataHelper obtains for the shared _Context. Creation and owner change run inside a
 * lock keyed by the type schema and the current method name.
 */
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.Services;
using System.Reflection;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.VSR.Base.Settings;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData;
using System.Web.Http;
using System.Linq;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    /// <summary>
    /// Manages ISelection; namespace root for all ISelection types.
    /// </summary>
    [AllowRole(Roles = "SelectionEditor")]
    public class ISelectionController : AuthorizedController<ISelection>
    {
        /// <summary>
        /// Can't delete built-in ISelection.
        /// </summary>
        /// <param name="entity">To be deleted.</param>
        /// <returns>True if the ISelection can be deleted.</returns>
        public static bool IsDeletePossible(ISelection entity)
        {
            // IDs at or below WellKnownIDs.NullID mark built-in selections; for them the rejection
            // goes through ThrowForbiddenError with the entity's display name in the message.
            if (entity.ID <= WellKnownIDs.NullID)
            {
                CtrlHelper.ThrowForbiddenError(
                    "Can't delete built-in ISelection: " + entity.DisplayName, AppStrings.PermissionDenied);
            }
            // No path in this method returns false, so a delete is refused only through the call
            // above.
            return true;
        }

        /// <summary>Throw if useless for derived type.</summary>
        /// <param name="type">One of "SelectionList", "SelectionChoice", "SelectionQuery".</param>
        public static void ThrowUseISelection(string type, string method)
        {
            // The method name appears twice in the message: type "SelectionList" and method "Run"
            // give "No SelectionList.Run; use ISelection.Run instead".
            CtrlHelper.ThrowWebAPIError(string.Format("No {0}.{1}; use ISelection.{2} instead", type, method, method));
        }

        /// <summary>Validate possible tag change.</summary>
        /// <param name="handler">Data container.</param>
        /// <param name="update">New data.</param>
        public static void ValidateChange(IEntitiesHandler handler, ISelection update)
        {
            // The incoming tag ID list is replaced with whatever ValidateTagIDs returns, so
            // callers must run this before handing the update on.
            update.IDLIST_Tags = ODataHelper.ValidateTagIDs(handler, update.IDLIST_Tags);
        }

        /// <summary>Notify all ISelectionMgr instances that an instance has changed.</summary>
        /// <param name="handler">Data container.</param>
        /// <param name="entity">ISelection changed.</param>
        /// <param name="force">True ensures a cached query result is not reused.</param>
        public static void NotifyChange(IEntitiesHandler handler, ISelection entity, bool force = false)
        {
            // The force flag is passed through unchanged; QueryDirController sets it from
            // DetectForce, while the other derived controllers keep the default false.
            ODataHelper.GetISelectionMgr(handler).NotifySelectionChanged(entity, force);
        }

        /// <summary>True if caller of EntityUpdate must notify about MyUserCredential change.</summary>
        /// <param name="Patch">As received from client; null to cause false.</param>
        public static bool DetectForce<T>(Delta<T> Patch) where T : SelectionQuery
        {
            // sP is the schema name of the MyUserCredential navigation property, for example
            // "MyUserCredential".
            var sP = SelectionQuery.SchemaProperties.MyUserCredential.Name;
            var pName = "MyUserCredential_ID";
            // The debug assertion checks that the hard-coded foreign-key name
            // "MyUserCredential_ID" begins with the schema property name, so a rename of that
            // property surfaces here.
            Log.ASR.DbgAssert(pName.StartsWith(sP, System.StringComparison.Ordinal),
                "FATAL: Seem to check for wrong schema property SelectionQuery." + pName);
            // A null patch, or a patch that leaves MyUserCredential_ID untouched, gives false.
            if ((Patch != null) && (Patch.GetChangedPropertyNames().Contains(pName)))
            {
                return true; // force result refresh
            }
            return false;
        }

        //--------------
        // OData support
        //==============

        /// <summary>Register actions.</summary>
        /// <param name="modelBuilder">As known to host controller.</param>
        /// <returns>Number of calls to NewProcedureConfiguration.</returns>
        internal static int RegisterActions(ODataConventionModelBuilder modelBuilder)
        {
            // Counts the actions declared below; the total returned is four.
            int actions = 0;

            // extends constructor
            var actionCreateSelection = modelBuilder.EntityType<ISelection>().Collection.Action("CreateSelection");
            actionCreateSelection.Parameter<string>("Type");
            actionCreateSelection.Parameter<string>("DisplayName");
            actionCreateSelection.Parameter<long>("OwnerID");
            actionCreateSelection.Parameter<string>("Comment");
            actionCreateSelection.Parameter<string>("TagNames");
            // The handler returns a single new entity wrapped as a queryable, which matches this
            // collection return type.
            actionCreateSelection.ReturnsCollectionFromEntitySet<ISelection>("ISelection");
            ++actions;

            // This action and the two after it are bound to one ISelection, so their handlers
            // receive the entity key from the URI.
            modelBuilder.EntityType<ISelection>().Action("GetSelectionUsedBy")
                .ReturnsCollectionFromEntitySet<EntityInfo>("EntityInfo");
            ++actions;

            var actionChangeSelectionOwner = modelBuilder.EntityType<ISelection>().Action("ChangeSelectionOwner");
            actionChangeSelectionOwner.Parameter<long>("NewOwner");
            actionChangeSelectionOwner.ReturnsCollectionFromEntitySet<ISelection>("ISelection");
            ++actions;

            var actionRunSelection = modelBuilder.EntityType<ISelection>().Action("RunSelection");
            // Inputs and Names are declared as string collections, matching the list reads in
            // RunSelection.
            actionRunSelection.CollectionParameter<string>("Inputs");
            actionRunSelection.CollectionParameter<string>("Names");
            actionRunSelection.Parameter<string>("Filter");
            actionRunSelection.Parameter<bool>("Verbose");
            actionRunSelection.ReturnsCollectionFromEntitySet<QueryResult>("QueryResult");
            ++actions;

            return actions;
        }


        /// <summary>Implement ISystem.CreateSelection.</summary>
        /// <returns>ISelection derived object.</returns>
        [HttpPost]
        public IHttpActionResult CreateSelection(ODataActionParameters parameters)
        {
            // Validate arguments.
            var type = GetParamRequired(parameters, "Type", string.Empty);
            // DisplayName and OwnerID are required like Type, while Comment and TagNames fall back
            // to empty strings when absent.
            var displayName = GetParamRequired(parameters, "DisplayName", string.Empty);
            var ownerId = GetParamRequired(parameters, "OwnerID", 0L);
            var comment = GetParamOptional(parameters, "Comment", string.Empty);
            var tagNames = GetParamOptional(parameters, "TagNames", string.Empty);
            var RequestInfo = GetRequestInfo();

            // Perform action.
            Log.OData.DebugFormat("[{0}] CreateSelection({1}) request: DisplayName='{2}'", IdentityName(), type, displayName);
            // The lock name comes from MethodBase.GetCurrentMethod().Name, here "CreateSelection",
            // so concurrent creations of this schema are serialized.
            ISelection entity; 
            using (LockerFactory.GetLocker(
                TypeSchema, MethodBase.GetCurrentMethod().Name))
            {
                entity = ODataHelper.GetISelectionMgr(_Context).CreateSelection(
                    RequestInfo, type, displayName, ownerId, comment, tagNames);
                // Computed properties are filled inside the lock, before the entity is returned to
                // the client.
                entity.SetComputedProps();
            }
            // Saving happens after the lock is released.
            _Context.SaveChanges(forcePrimary: false);

            // Return result.
            return Ok(ODataHelper.AsQueryable(entity));
        }

        /// <summary>Implement ISelection.GetSelectionUsedBy.</summary>
        [HttpPost]
        public IHttpActionResult GetSelectionUsedBy([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Validate arguments.
            var RequestInfo = GetRequestInfo();
            // The admin check runs before the key lookup, so non-admin callers are refused without
            // the entity being read.
            ODataHelper.RequireAdmin(RequestInfo);
            var entity = GetEntityOrThrow(key);

            // Perform action.
            var used = ODataHelper.GetISelectionMgr(_Context).GetUsedBy(RequestInfo, entity).ToList();
            // ToList materializes the result once, so the logged count and the returned list come
            // from the same data.
            Log.OData.InfoFormat("[{0}] GetSelectionUsedBy {1} instances.", IdentityName(), used.Count);

            // Return result.
            return Ok(used.AsQueryable());
        }

        /// <summary>Implement ISelection.ChangeSelectionOwner.</summary>
        [HttpPost]
        public IHttpActionResult ChangeSelectionOwner([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Validate arguments.
            var RequestInfo = GetRequestInfo();
            // Changing an owner needs full admin rights, a stronger check than GetSelectionUsedBy
            // requires.
            ODataHelper.RequireFullAdmin(RequestInfo);
            var entity = GetEntityOrThrow(key);
            // Unlike the other handlers, this parameter is read straight from the dictionary and
            // unboxed as long rather than through a GetParam helper.
            var newOwner = (long)parameters["NewOwner"];

            // Perform action.
            using (LockerFactory.GetLocker(
                TypeSchema, MethodBase.GetCurrentMethod().Name))
            {
                // The change goes through the system service, not the selection manager, and runs
                // under a lock named "ChangeSelectionOwner".
                ODataHelper.GetISystem(_Context).ChangeOwner(RequestInfo, entity, newOwner);
            }

            // Return result.
            return Ok(ODataHelper.AsQueryable(entity));
        }

        /// <summary>Implement ISelection.RunSelection.</summary>
        [HttpPost]
        public IHttpActionResult RunSelection([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Validate arguments.
            var entity = GetEntityOrThrow(key);
            // The entity is fetched first because its Verbose value is the default for the Verbose
            // parameter.
            var RequestInfo = GetRequestInfo();
            var inputs = GetListParamOptional(parameters, "Inputs", new string[0]);
            // Inputs default to an empty array, while Names default to null.
            var names = GetListParamOptional<string>(parameters, "Names", null);
            var filter = GetParamOptional(parameters, "Filter", string.Empty);
            var verbose = GetParamOptional(parameters, "Verbose", entity.Verbose);

            // Perform action.
            Log.OData.DebugFormat("[{0}] RunSelection({1}) request", IdentityName(), entity.ToStringD());
            var queryResult = ODataHelper.GetISelectionMgr(_Context)
                .RunSelection(RequestInfo, entity, inputs, names, filter, verbose);

            // Return result.
            return Ok(ODataHelper.AsQueryable(queryResult));
        }

        // Constructor and other members
        //==============================

        public override EntitySchema TypeSchema
        {
            // Returns the schema that the base controller and the locks in this class use for
            // ISelection.
            get { return ISelection.Schema; }
        }

        public ISelectionController(IEntitiesHandler handler) :
            base(handler)
        {
            Initialize_ISelectionController();
        }
        void Initialize_ISelectionController()
        {
            // Limits access to owned entities under the base controller's owner-only policy.
            IsPolicyOwnerOnly = true;
        }

        /// <summary>
        /// Navigation getter: the read check runs on the related items before their computed
        /// properties are filled, then EnableQuery applies OData query options to the result.
        /// </summary>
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
