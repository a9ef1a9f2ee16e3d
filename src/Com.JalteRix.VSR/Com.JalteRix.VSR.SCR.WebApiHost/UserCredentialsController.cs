/*
 * An OData controller for UserCredentials entities. Reads go through a role check before the base
 * query. Deletes and updates keep the external credential store in step with the database when an
 * entry's StoreMode is CredMan, and they raise a Conflict error when the store call fails.
 * RegisterActions declares three custom actions, and the action methods read their parameters by
 * the names declared there. Creating a credential and changing its owner both run under a lock
 * from LockerFactory keyed by this type and the method name. The navigation getters load the
 * parent, check read access on the related entities and compute their properties before returning
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Web.Http.Controllers;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Microsoft.AspNet.OData;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Logging;
using System.Net;
using Com.JalteRix.VSR.Base.Services;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using System.Reflection;

namespace Com.JalteRix.VSR.SCR.WebApiHost {

	[AllowRole(Roles = "CredsEditor")]
	public class UserCredentialsController : AuthorizedController<UserCredentials> {
	
		// GET: api/UserCredentials
		public override IQueryable<UserCredentials> Get() {
			// This check runs before base.Get, so if it throws, no query is built or returned.
			ODataHelper.DenyRolesExcept(GetRequestInfo(), "CredsEditor", TypeSchema.ClassName);
			return base.Get();
		}

		// DELETE: api/UserCredentials(key)
		protected override void EntityDeleted(UserCredentials DeletedEntity) {
			ASRuntime MethodRT = new ASRuntime();
			// The base deletion handling runs first. The vault entry is then removed only for
			// CredMan-stored credentials, since CleartextDB entries keep nothing outside the
			// database.
			base.EntityDeleted(DeletedEntity);
			// remove the credential from the credential vault as well
			if (DeletedEntity.StoreMode == PwdSource.CredMan &&
				!ODataHelper.GetIUserCredsMgr(_Context).DeleteInCredsStore(DeletedEntity))
				CtrlHelper.ThrowWebAPIError(HttpStatusCode.Conflict, string.Format("Error: Delete Credential {0} failed.", DeletedEntity.CredManKey));
			Log.OData.InfoFormat("[{0}] {1} deleted ({2}).", IdentityName(), BaseEntity.DbgStringDisplay(DeletedEntity), MethodRT.Elapsed);
		}

		// PUT: api/UserCredentials(key)
		protected override Boolean BeforeEntityUpdate(UserCredentials Update, UserCredentials OriginalEntity, Delta<UserCredentials> Patch = null) {
			ASRuntime MethodRT = new ASRuntime();
			// Make sure we don't modify owner
			RequestInfo requestInfo = GetRequestInfo();
			// Owner is always overwritten from the request, so an Owner value sent in the patch
			// has no effect.
			Update.Owner = requestInfo.Owner;
			switch (OriginalEntity.StoreMode) {
				case PwdSource.CredMan:
					// The credential manager key must not be changed.
					Update.CredManKey = OriginalEntity.CredManKey;
					if (!ODataHelper.GetIUserCredsMgr(_Context).UpdateInCredsStore(Update, OriginalEntity))
						CtrlHelper.ThrowWebAPIError(HttpStatusCode.Conflict, String.Format("Error: Update Credential {0} failed.", OriginalEntity.CredManKey));

					Log.OData.InfoFormat("Updated {0} in Windows CredMan ('{1}', {2}).",
						OriginalEntity, OriginalEntity.CredManKey, MethodRT.Elapsed);
					break;
				// Here the credential values live in the entity itself, so there is no external
				// entry to update.
				case PwdSource.CleartextDB:
					// we just carry the values in this case
					break;
				// An unknown mode is only logged: the update still goes ahead and the method
				// returns true.
				default:
					Log.ASR.ErrorFormat("Unexpected StoreMode '{0}' in {1}", OriginalEntity.StoreMode, OriginalEntity.ToStringD());
					break;
			}
			// This must stay after the store update, which receives Update while it still holds
			// the password; after this point the entity carries an empty value.
			Update.RT_Password = "";
			Update.RT_RefMissing = false;
			// The tag ID list is replaced with whatever ValidateTagIDs returns for the incoming
			// list.
			Update.IDLIST_Tags = ODataHelper.ValidateTagIDs(_Context, Update.IDLIST_Tags);
			return true; // supply the update
		}

		// purpose is to register this controller action names in MetaData
		internal static int RegisterActions(ODataConventionModelBuilder modelBuilder) {
			// The counter goes up once per declared action, so it ends at three; it is logged and
			// returned to the caller.
			int ActionsRegistered = 0;
			// These parameter names must match the keys that CreateUserCredentials reads from
			// ODataActionParameters. If one side is renamed, the lookup fails at request time.
			var unsyncAction = modelBuilder.EntityType<UserCredentials>().Collection.Action("CreateUserCredentials");
			unsyncAction.Parameter<string>("DisplayName");
			unsyncAction.Parameter<long>("OwnerID");
			unsyncAction.Parameter<string>("Username");
			unsyncAction.Parameter<string>("Domain");
			unsyncAction.Parameter<string>("CredManKey");
			unsyncAction.Parameter<string>("RT_Password");
			unsyncAction.Parameter<string>("RT_Tags");
			unsyncAction.ReturnsCollectionFromEntitySet<UserCredentials>("UserCredentials");
			++ActionsRegistered;

			// an action that is on a single entity: path is UserCredentials(key)/GetCredUsedBy
			modelBuilder.EntityType<UserCredentials>().Action("GetCredUsedBy").ReturnsCollectionFromEntitySet<EntityInfo>("EntityInfo");
			++ActionsRegistered;
			// an action that is requiring admin privs: path is UserCredentials(key)/ChangeCredOwner
			var transferOwnerOfCredAction = modelBuilder.EntityType<UserCredentials>().Action("ChangeCredOwner");
			transferOwnerOfCredAction.Parameter<long>("NewOwner");
			transferOwnerOfCredAction.ReturnsCollectionFromEntitySet<UserCredentials>("UserCredentials");
			++ActionsRegistered;

			Log.OData.InfoFormat("UserCredentialsController: {0} OData actions registered.", ActionsRegistered);
			return ActionsRegistered;
		}

		[HttpPost]
		public IHttpActionResult CreateUserCredentials(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			// The string casts pass a null value through, but the Int64 unboxing of OwnerID throws
			// if that value is null.
			String DisplayName = (String)parameters["DisplayName"];
			Int64 OwnerID = (Int64)parameters["OwnerID"];
			String Username = (String)parameters["Username"];
			String Domain = (String)parameters["Domain"];
			String CredManKey = (String)parameters["CredManKey"];
			String Password = (String)parameters["RT_Password"];
			String Tags = (String)parameters["RT_Tags"];
			Log.OData.InfoFormat("[{0}] Create: '{1}', key: {2}, owner: {3}",
				IdentityName(), DisplayName, CredManKey, OwnerID);

			UserCredentials Creds; // out of lock
			//-----------------------------------------------------------------
			using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name)) {
				String NewCredsTags = ODataHelper.GenerateTagIDs(_Context, Tags);
				Creds = ODataHelper.GetIUserCredsMgr(_Context).Create(GetRequestInfo(),
					DisplayName, OwnerID,
					Username, Domain, CredManKey, Password, NewCredsTags);
				// A null result from Create becomes a Conflict error. The message runs CredManKey
				// and Username together with no separator, for example "key" and "bob" give
				// "keybob".
				if (Creds == null)
					CtrlHelper.ThrowWebAPIError(HttpStatusCode.Conflict, string.Format("[{0}] Error OData CreateUserCredentials {1} failed: {2}{3}",
						IdentityName(), DisplayName, CredManKey, Username));
				else
					Creds.SetComputedProps();
			}
			//-----------------------------------------------------------------
			_Context.SaveChanges();
			Log.OData.InfoFormat("[{0}] {1} created: {2} ({3}).",
				IdentityName(), Creds, Creds.CredManKey, MethodRT.Elapsed);
			// The single created entity is wrapped as a queryable so the result has the collection
			// shape the action declares.
			return Ok(ODataHelper.AsQueryable(Creds));
		}

		[HttpPost]
		public IHttpActionResult GetCredUsedBy([FromODataUri] long key, ODataActionParameters parameters) {
			RequestInfo RequestInfo = GetRequestInfo();
			// The admin check comes before the entity is loaded, so a caller without admin rights
			// gets no lookup and no not-found error.
			ODataHelper.RequireAdmin(RequestInfo);
			UserCredentials Creds = GetEntityOrThrow(key);
			var UsedByList = ODataHelper.GetIUserCredsMgr(_Context).GetUsedBy(RequestInfo, Creds).ToList();
			Log.OData.InfoFormat("[{0}] GetCredUsedBy {1} instances.", IdentityName(), UsedByList.Count);
			return Ok(UsedByList.AsQueryable());
		}

		[HttpPost]
		public IHttpActionResult ChangeCredOwner([FromODataUri] long key, ODataActionParameters parameters) {
			RequestInfo RequestInfo = GetRequestInfo();
			// The full-admin check precedes both the load and the lock. The owner change itself
			// runs inside the lock keyed by this method's name.
			ODataHelper.RequireFullAdmin(RequestInfo);
			UserCredentials Creds = GetEntityOrThrow(key);
			Int64 parameterNewOwner = (Int64)parameters["NewOwner"];
			using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name)) {
				ODataHelper.GetISystem(_Context).ChangeOwner(RequestInfo, Creds, parameterNewOwner);
			}
			return Ok(ODataHelper.AsQueryable(Creds));
		}

		//std: derived classes have 'override' everywhere
		public override EntitySchema TypeSchema { get { return UserCredentials.Schema; } }

		public UserCredentialsController(IEntitiesHandler handler) : base(handler) {
			Initialize_UserCredentialsController();
		}

		private void Initialize_UserCredentialsController() {
			// These settings allow writes, while IsPolicyOwnerOnly is set to true.
			IsPolicyReadOnly = false;
			IsPolicyOwnerOnly = true;
		}

		// navigation: the job controls using this credential
		[EnableQuery]
		public IQueryable<JobControl> GetMyJobControls([FromODataUri] long key) {
			// Each navigation getter follows the same sequence: load the parent or throw, check
			// read access on the related entities, set their computed properties, then return a
			// queryable that EnableQuery can filter.
			IEnumerable<JobControl> jobControls = GetEntityOrThrow(key).GetMyJobControls();
			CheckReadOrThrow<JobControl>(jobControls, null);
			BaseEntity.SetComputedProps(jobControls);
			return jobControls.AsQueryable();
		}

		// navigation: the action contexts using this credential
		[EnableQuery]
		public IQueryable<ActionContext> GetMyActionContexts([FromODataUri] long key) {
			IEnumerable<ActionContext> actionContexts = GetEntityOrThrow(key).GetMyActionContexts();
			CheckReadOrThrow<ActionContext>(actionContexts, null);
			BaseEntity.SetComputedProps(actionContexts);
			return actionContexts.AsQueryable();
		}

		// navigation: the target items using this credential
		[EnableQuery]
		public IQueryable<TargetItem> GetMyTargetItems([FromODataUri] long key) {
			IEnumerable<TargetItem> targetItems = GetEntityOrThrow(key).GetMyTargetItems();
			CheckReadOrThrow<TargetItem>(targetItems, null);
			BaseEntity.SetComputedProps(targetItems);
			return targetItems.AsQueryable();
		}

		// navigation: the parameter references to this credential
		[EnableQuery]
		public IQueryable<ParamCredentialRef> GetMyParamCredentialRefs([FromODataUri] long key) {
			IEnumerable<ParamCredentialRef> credentialRefs = GetEntityOrThrow(key).GetMyParamCredentialRefs();
			CheckReadOrThrow<ParamCredentialRef>(credentialRefs, null);
			BaseEntity.SetComputedProps(credentialRefs);
			return credentialRefs.AsQueryable();
		}

		// navigation: the SQL connector using this credential
		[EnableQuery]
		public SQLConnect GetMySQLConnector([FromODataUri] long key) {
			// This is the single-entity variant: it returns the one connector rather than a
			// queryable, running the same read check and computed-property step.
			SQLConnect connector = GetEntityOrThrow(key).GetMySQLConnector();
			CheckReadOrThrow<SQLConnect>(connector, null);
			BaseEntity.SetComputedProps(connector);
			return connector;
		}

		// navigation: the selection queries using this credential
		[EnableQuery]
		public IQueryable<SelectionQuery> GetMySelections([FromODataUri] long key) {
			IEnumerable<SelectionQuery> selections = GetEntityOrThrow(key).GetMySelections();
			CheckReadOrThrow<SelectionQuery>(selections, null);
			BaseEntity.SetComputedProps(selections);
			return selections.AsQueryable();
		}
	}
}
