/*
 * Serves the target entity over OData. RegisterActions adds six action names to the model at
 * startup, each POST method below handles one of them, and BeforeEntityUpdate checks a PATCH
 * before the base class applies it. The create and change actions read their parameters first.
 * They then do the work through the target manager inside a lock keyed by TypeSchema and the
 * method name, and call SaveChanges after the lock is released. The container and O365 creations
 * share one helper that takes the manager call as a delegate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Web.Http;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;

namespace Com.JalteRix.VSR.SCR.WebApiHost {

	[AllowRole(Roles = "TargetEditor")]
	public class TargetItemController : AuthorizedController<TargetItem> {

		// PATCH: api/TargetItem(key) - a connection's port must be valid
		protected override bool BeforeEntityUpdate(TargetItem Update, TargetItem OriginalEntity, Delta<TargetItem> Patch = null) {
			// Only a TargetConnection has its port checked; other target kinds skip straight to
			// the tag check.
			var connection = Update as TargetConnection;
			if (connection != null && !ODataHelper.GetITargetMgr(_Context).ValidatePort(connection))
				CtrlHelper.ThrowWebAPIError(string.Format("Invalid port {0}.", connection.Port));
			// The tag ID list is replaced by what ValidateTagIDs returns before the base update
			// runs.
			Update.IDLIST_Tags = ODataHelper.ValidateTagIDs(_Context, Update.IDLIST_Tags);
			return base.BeforeEntityUpdate(Update, OriginalEntity, Patch);
		}

		// purpose is to register this controller action names in MetaData
		internal static int RegisterActions(ODataConventionModelBuilder modelBuilder) {
			// Incremented once per action (CreateTarget, the two from the loop,
			// ChangeContainerTargets, GetTargetUsedBy and ChangeTargetOwner), so this returns 6.
			int ActionsRegistered = 0;
			var createAction = modelBuilder.EntityType<TargetItem>().Collection.Action("CreateTarget");
			createAction.Parameter<string>("DisplayName");
			createAction.Parameter<long>("OwnerID");
			createAction.Parameter<string>("ComputerName");
			createAction.Parameter<string>("Comment");
			createAction.CollectionParameter<string>("TagNames");
			createAction.ReturnsCollectionFromEntitySet<TargetItem>("TargetItem");
			++ActionsRegistered;
			// Both kinds take the same parameters as CreateTarget, except for ComputerName.
			foreach (var name in new[] { "CreateTargetContainer", "CreateTargetO365" }) {
				var createKind = modelBuilder.EntityType<TargetItem>().Collection.Action(name);
				createKind.Parameter<string>("DisplayName");
				createKind.Parameter<long>("OwnerID");
				createKind.Parameter<string>("Comment");
				createKind.CollectionParameter<string>("TagNames");
				createKind.ReturnsCollectionFromEntitySet<TargetItem>("TargetItem");
				++ActionsRegistered;
			}
			// path is TargetItem(key)/ChangeContainerTargets, on a target container
			var containerAction = modelBuilder.EntityType<TargetItem>().Action("ChangeContainerTargets");
			containerAction.Parameter<string>("IDLIST_Targets");
			containerAction.ReturnsCollectionFromEntitySet<TargetItem>("TargetItem");
			++ActionsRegistered;

			// an action that is on a single entity: path is TargetItem(key)/GetTargetUsedBy
			modelBuilder.EntityType<TargetItem>().Action("GetTargetUsedBy").ReturnsCollectionFromEntitySet<EntityInfo>("EntityInfo");
			++ActionsRegistered;
			// an action that is requiring admin privs: path is TargetItem(key)/ChangeTargetOwner
			var ownerAction = modelBuilder.EntityType<TargetItem>().Action("ChangeTargetOwner");
			ownerAction.Parameter<long>("NewOwner");
			ownerAction.ReturnsCollectionFromEntitySet<TargetItem>("TargetItem");
			++ActionsRegistered;

			Log.OData.InfoFormat("TargetItemController: {0} OData actions registered.", ActionsRegistered);
			return ActionsRegistered;
		}

		[HttpPost]
		public IHttpActionResult CreateTarget(ODataActionParameters parameters) {
			// Started before the parameters are read, so the logged time covers the whole call.
			ASRuntime MethodRT = new ASRuntime();
			// All parameters are read before the lock is taken, so the lock covers only the
			// manager call and SetComputedProps.
			String DisplayName = GetParamRequired(parameters, "DisplayName", string.Empty);
			Int64 OwnerID = GetParamRequired(parameters, "OwnerID", 0L);
			String ComputerName = GetParamRequired(parameters, "ComputerName", string.Empty);
			String Comment = GetParamOptional(parameters, "Comment", string.Empty);
			String[] TagNames = GetListParamOptional(parameters, "TagNames", new string[0]);

			Target Target;
			using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name)) {
				Target = ODataHelper.GetITargetMgr(_Context).CreateTarget(GetRequestInfo(), DisplayName, OwnerID, ComputerName, Comment, TagNames);
				Target.SetComputedProps();
			}
			// SaveChanges runs after the lock is released, so the lock does not cover the save.
			_Context.SaveChanges();
			Log.OData.InfoFormat("[{0}] {1} created: {2} ({3}).", IdentityName(), Target, ComputerName, MethodRT.Elapsed);
			return Ok(ODataHelper.AsQueryable<TargetItem>(Target));
		}

		[HttpPost]
		public IHttpActionResult CreateTargetContainer(ODataActionParameters parameters) {
			// The manager call is passed as a lambda, so the shared helper does the parameter
			// reading, locking and saving.
			return _CreateTargetOfKind(parameters, (mgr, req, name, owner, comment, tags) => mgr.CreateTargetContainer(req, name, owner, comment, tags));
		}

		[HttpPost]
		public IHttpActionResult CreateTargetO365(ODataActionParameters parameters) {
			return _CreateTargetOfKind(parameters, (mgr, req, name, owner, comment, tags) => mgr.CreateTargetO365(req, name, owner, comment, tags));
		}

		private IHttpActionResult _CreateTargetOfKind(ODataActionParameters parameters, Func<ITargetMgr, RequestInfo, string, long, string, string[], TargetItem> create) {
			ASRuntime MethodRT = new ASRuntime();
			String DisplayName = GetParamRequired(parameters, "DisplayName", string.Empty);
			Int64 OwnerID = GetParamRequired(parameters, "OwnerID", 0L);
			String Comment = GetParamOptional(parameters, "Comment", string.Empty);
			String[] TagNames = GetListParamOptional(parameters, "TagNames", new string[0]);

			TargetItem Target;
			// GetCurrentMethod runs inside this helper, so CreateTargetContainer and
			// CreateTargetO365 both lock on the name _CreateTargetOfKind. They share that lock
			// with each other but not with CreateTarget.
			using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name)) {
				Target = create(ODataHelper.GetITargetMgr(_Context), GetRequestInfo(), DisplayName, OwnerID, Comment, TagNames);
				Target.SetComputedProps();
			}
			_Context.SaveChanges();
			Log.OData.InfoFormat("[{0}] {1} created ({2}).", IdentityName(), Target, MethodRT.Elapsed);
			return Ok(ODataHelper.AsQueryable<TargetItem>(Target));
		}

		[HttpPost]
		public IHttpActionResult ChangeContainerTargets([FromODataUri] long key, ODataActionParameters parameters) {
			// The as cast gives null for any target that is not a TargetContainer, and such a
			// target is refused with an error.
			TargetContainer Container = GetEntityOrThrow(key) as TargetContainer;
			if (Container == null)
				CtrlHelper.ThrowWebAPIError("Not a target container.");
			// The list string is passed unchanged to the manager's ChangeContainerTargets.
			String IDLIST_Targets = GetParamRequired(parameters, "IDLIST_Targets", string.Empty);
			using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name)) {
				ODataHelper.GetITargetMgr(_Context).ChangeContainerTargets(GetRequestInfo(), Container, IDLIST_Targets);
				Container.SetComputedProps();
			}
			_Context.SaveChanges();
			return Ok(ODataHelper.AsQueryable<TargetItem>(Container));
		}

		[HttpPost]
		public IHttpActionResult GetTargetUsedBy([FromODataUri] long key, ODataActionParameters parameters) {
			RequestInfo RequestInfo = GetRequestInfo();
			// Listing what uses a target needs only RequireAdmin, while ChangeTargetOwner below
			// needs RequireFullAdmin.
			ODataHelper.RequireAdmin(RequestInfo);
			TargetItem Target = GetEntityOrThrow(key);
			var UsedByList = ODataHelper.GetITargetMgr(_Context).GetUsedBy(RequestInfo, Target).ToList();
			Log.OData.InfoFormat("[{0}] GetTargetUsedBy {1} instances.", IdentityName(), UsedByList.Count);
			return Ok(UsedByList.AsQueryable());
		}

		[HttpPost]
		public IHttpActionResult ChangeTargetOwner([FromODataUri] long key, ODataActionParameters parameters) {
			RequestInfo RequestInfo = GetRequestInfo();
			ODataHelper.RequireFullAdmin(RequestInfo);
			TargetItem Target = GetEntityOrThrow(key);
			Int64 NewOwner = GetParamRequired(parameters, "NewOwner", 0L);
			// Locked under TypeSchema and the name ChangeTargetOwner; the owner change goes
			// through the system service, not the target manager.
			using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name)) {
				ODataHelper.GetISystem(_Context).ChangeOwner(RequestInfo, Target, NewOwner);
			}
			return Ok(ODataHelper.AsQueryable(Target));
		}

		/// <summary>
		/// TypeSchema also keys every lock taken in this controller.
		/// </summary>
		public override EntitySchema TypeSchema { get { return TargetItem.Schema; } }

		public TargetItemController(IEntitiesHandler handler) : base(handler) {
			// Read-only policy is turned off explicitly here and owner-only policy is turned on,
			// both for the base class to apply.
			IsPolicyReadOnly = false;
			IsPolicyOwnerOnly = true;
		}
	}
}
