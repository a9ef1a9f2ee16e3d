/*
 * Exposes connector settings and connector instances as OData Web API controllers.
 * IConnectSettingsController reads the settings set and registers an email send action. Each
 * derived settings controller refuses Get and GetEntityByKey and names IConnectSettings in its
 * error. IConnectInstanceController registers two create actions and refuses update and delete on
 * the base type, so those requests go to the WebSvcConnect and EmailInInstance controllers, which
 * share its delete rule and refresh license status after changes. The static RegisterActions
 * methods have to run while the OData model is built, so that the bound actions exist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
	//// ---- REST API data model for OData WEB services ---- ////

	//
	// IConnectSettingsController
	//
	public class IConnectSettingsController : AuthorizedController<IConnectSettings> {
		////
		protected override IEnumerable<IConnectSettings> FilterGetEntities(IEnumerable<IConnectSettings> entities) {
			// The ConnectEditor role check runs before the base filter on every collection read.
			// This class carries no AllowRole attribute, so this call is the only place where it
			// names that role.
			ODataHelper.DenyRolesExcept(GetRequestInfo(), "ConnectEditor", TypeSchema.ClassName);
			entities = base.FilterGetEntities(entities);
			return entities;
		}
		protected override bool FilterGetEntity(IConnectSettings entity) {
			// Calls base.Get() and discards its result. Returning true lets every single entity
			// through this filter.
			base.Get();
			return true;
		}

		////
		public static void ThrowUseIConnectSettings(string type, string method) {
			// Shared by the derived settings controllers below. For example, type "SQLConnect" and
			// method "Get" give the message "No SQLConnect.Get; use IConnectSettings.Get instead".
			CtrlHelper.ThrowWebAPIError("No {0}.{1}; use {2}.{3} instead".Substitute(type, method, nameof(IConnectSettings), method));
		}

		////
		internal static int RegisterActions(Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder modelBuilder) {
			// Counts the actions added to the builder, so the return value here is 1.
			var numBAct = 0;
			// The action is bound to the IConnectSettings collection rather than to one entity, so
			// it is posted against the entity set, with four string parameters.
			var EmailConnectorSendConfiguration = modelBuilder.EntityType<IConnectSettings>().Collection.Action("EmailConnectorSend");
			EmailConnectorSendConfiguration.Parameter<string>("To");
			EmailConnectorSendConfiguration.Parameter<string>("Subject");
			EmailConnectorSendConfiguration.Parameter<string>("BodyTEXT");
			EmailConnectorSendConfiguration.Parameter<string>("BodyHTML");
			EmailConnectorSendConfiguration.ReturnsCollectionFromEntitySet<IConnectSettings>(nameof(IConnectSettings));
			++numBAct;
			return numBAct;
		}

		//
		// EmailConnectSend
		//
		[HttpPost]
		public IHttpActionResult EmailConnectorSend(ODataActionParameters parameters) {
			// ODataActionParameters is a dictionary, so a parameter missing from the payload makes
			// the indexer throw. A parameter sent as null casts to a null string.
			var To = (string) parameters["To"];
			var Subject = (string) parameters["Subject"];
			var BodyTEXT = (string) parameters["BodyTEXT"];
			var BodyHTML = (string) parameters["BodyHTML"];

			Log.OData.DebugFormat("[{0}] EmailConnectorSend request: To='{1}'", IdentityName(), To);

			EmailOutConnect rslt = null;

			// The locker is keyed by the schema and this method's name, "EmailConnectorSend", and
			// it is held until the using block ends, so the send runs inside it.
			using (LockerFactory.GetLocker(TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
				// A false result from the connector manager is reported through ThrowWebAPIError.
				if (!ODataHelper.GetIConnectorMgr(_Context).EmailConnectorSend(GetRequestInfo(), To, Subject, BodyTEXT, BodyHTML))
					CtrlHelper.ThrowWebAPIError("Sending email is not possible.");
			}

			return Ok(ODataHelper.AsQueryable(rslt));
		}

		public override EntitySchema TypeSchema {
			get { return IConnectSettings.Schema; }
		}

		////
		public IConnectSettingsController(IEntitiesHandler handler) : base(handler) {
			Initialize_IConnectSettingsController();
		}

		private void Initialize_IConnectSettingsController() {
		}
	}

	//
	// VCConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class VCConnectController : AuthorizedController<VCConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<VCConnect> Get() {
			// Collection reads of this derived type are refused with an error that points to
			// IConnectSettings.Get. The return null is reached only if the helper returns.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override VCConnect GetEntityByKey(long key) {
			// Reads of a single entity by key are refused the same way, naming GetEntityByKey.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return VCConnect.Schema; }
		}

		////
		public VCConnectController(IEntitiesHandler handler) : base(handler) {
		}
	}

	//
	// IConnectCredController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class IConnectCredController : AuthorizedController<IConnectCred> {
		//// Doesn't have a public entity set.
		public override IQueryable<IConnectCred> Get() {
			// Same redirect as the other settings types; only the class name in the message
			// differs.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override IConnectCred GetEntityByKey(long key) {
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return IConnectCred.Schema; }
		}

		////
		public IConnectCredController(IEntitiesHandler handler) : base(handler) {
		}
	}

	//
	// SQLConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class SQLConnectController : AuthorizedController<SQLConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<SQLConnect> Get() {
			// Collection reads of SQLConnect are refused, but the GetMyUserCredential function
			// below still resolves individual entities.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override SQLConnect GetEntityByKey(long key) {
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return SQLConnect.Schema; }
		}

		////
		public SQLConnectController(IEntitiesHandler handler) : base(handler) {
		}

		//
		// GetMyUserCredential
		//
		[EnableQuery]
		public UserCredentials GetMyUserCredential([FromODataUri] Int64 key) {
			// The key is resolved before the credential is fetched. Read permission is checked on
			// the returned credential, and computed properties are set only after that check.
			var pE = GetEntityOrThrow(key);
			UserCredentials rslt = pE.GetMyUserCredential();

			CheckReadOrThrow<UserCredentials>(rslt);

			BaseEntity.SetComputedProps(rslt);

			return rslt;
		}
	}

	//
	// IHostConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class IHostConnectController : AuthorizedController<IHostConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<IHostConnect> Get() {
			// Same redirect to IConnectSettings as the other derived settings types.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override IHostConnect GetEntityByKey(long key) {
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return IHostConnect.Schema; }
		}

		////
		public IHostConnectController(IEntitiesHandler handler) : base(handler) {
		}
	}

	//
	// EmailOutConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class EmailOutConnectController : AuthorizedController<EmailOutConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<EmailOutConnect> Get() {
			// Same redirect to IConnectSettings as the other derived settings types.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override EmailOutConnect GetEntityByKey(long key) {
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return EmailOutConnect.Schema; }
		}

		////
		public EmailOutConnectController(IEntitiesHandler handler) : base(handler) {
		}
	}

	//
	// EmailInConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class EmailInConnectController : AuthorizedController<EmailInConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<EmailInConnect> Get() {
			// Same redirect to IConnectSettings as the other derived settings types.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override EmailInConnect GetEntityByKey(long key) {
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return EmailInConnect.Schema; }
		}

		////
		public EmailInConnectController(IEntitiesHandler handler) : base(handler) {
		}
	}

	//
	// PwdConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class PwdConnectController : AuthorizedController<PwdConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<PwdConnect> Get() {
			// Same redirect to IConnectSettings as the other derived settings types.
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "Get");
			return null;
		}
		protected override PwdConnect GetEntityByKey(long key) {
			IConnectSettingsController.ThrowUseIConnectSettings(TypeSchema.ClassName, "GetEntityByKey");
			return null;
		}

		public override EntitySchema TypeSchema {
			get { return PwdConnect.Schema; }
		}

		////
		public PwdConnectController(IEntitiesHandler handler) : base(handler) {
		}
	}

	//
	// IConnectInstanceController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class IConnectInstanceController : AuthorizedController<IConnectInstance> {
		////
		protected override IEnumerable<IConnectInstance> FilterGetEntities(IEnumerable<IConnectInstance> entities) {
			// Unlike the settings filter, this one also refreshes license status on every
			// collection read, after the role check and the base filter.
			ODataHelper.DenyRolesExcept(GetRequestInfo(), "ConnectEditor", TypeSchema.ClassName);
			entities = base.FilterGetEntities(entities);
			ODataHelper.GetIConnectorMgr(_Context).RefreshLicStatus();
			return entities;
		}
		protected override bool FilterGetEntity(IConnectInstance entity) {
			base.Get();
			return true;
		}
		/// <summary>
		/// Forbid DELETE as base type.
		/// </summary>
		protected override bool BeforeDeleteEntity(IConnectInstance entity) {
			// Deletes must go through the derived-type controllers, which apply IsDeletePossible.
			// The false return is reached only if the helper returns.
			CtrlHelper.ThrowWebAPIError("Unexpected delete {0} as {1}. Delete as derived type instead.".Substitute(entity.ToStringD(), nameof(IConnectInstance)));
			return false;
		}
		protected override bool BeforeEntityUpdate(IConnectInstance Update, IConnectInstance OriginalEntity, Delta<IConnectInstance> Patch = null) {
			// Updates are refused on the base type the same way, and the message names the
			// original entity.
			CtrlHelper.ThrowWebAPIError("Unexpected update {0} as {1}. Update as derived type instead.".Substitute(OriginalEntity.ToStringD(), nameof(IConnectInstance)));
			return false;
		}

		////
		public static bool IsDeletePossible(IConnectInstance entity) {
			// An ID at or below NullID counts as built-in and is refused with a forbidden error;
			// any higher ID passes and returns true.
			if (entity.ID <= WellKnownIDs.NullID) {
				CtrlHelper.ThrowForbiddenError("Can't delete built-in " + entity.ClassName + ": " + entity.DisplayName, AppStrings.PermissionDenied);
			}
			return true;
		}

		////
		public static void ThrowUseIConnectInstance(string type, string method) {
			// Like ThrowUseIConnectSettings, but the message points to IConnectInstance. For
			// example: "No WebSvcConnect.Get; use IConnectInstance.Get instead".
			CtrlHelper.ThrowWebAPIError("No {0}.{1}; use {2}.{3} instead".Substitute(type, method, nameof(IConnectInstance), method));
		}

		////
		internal static int RegisterActions(Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder modelBuilder) {
			var numBAct = 0;
			// Registers two actions bound to the collection, each taking DisplayName, Comment and
			// Active, so the method returns 2.
			var CreateWebSvcConnectConfiguration = modelBuilder.EntityType<IConnectInstance>().Collection.Action("CreateWebSvcConnect");
			CreateWebSvcConnectConfiguration.Parameter<string>("DisplayName");
			CreateWebSvcConnectConfiguration.Parameter<string>("Comment");
			CreateWebSvcConnectConfiguration.Parameter<bool>("Active");
			CreateWebSvcConnectConfiguration.ReturnsCollectionFromEntitySet<IConnectInstance>(nameof(IConnectInstance));
			++numBAct;
			var CreateEmailInInstanceConfiguration = modelBuilder.EntityType<IConnectInstance>().Collection.Action("CreateEmailInInstance");
			CreateEmailInInstanceConfiguration.Parameter<string>("DisplayName");
			CreateEmailInInstanceConfiguration.Parameter<string>("Comment");
			CreateEmailInInstanceConfiguration.Parameter<bool>("Active");
			CreateEmailInInstanceConfiguration.ReturnsCollectionFromEntitySet<IConnectInstance>(nameof(IConnectInstance));
			++numBAct;
			return numBAct;
		}

		//
		// CreateWebSvcConnect
		//
		[HttpPost]
		public IHttpActionResult CreateWebSvcConnect(ODataActionParameters parameters) {
			var DisplayName = (string) parameters["DisplayName"];
			var Comment = (string) parameters["Comment"];
			// A null Active value throws when it is unboxed to bool, while null strings pass
			// through to the manager.
			var Active = (bool) parameters["Active"];

			Log.OData.DebugFormat("[{0}] CreateWebSvcConnect request: DisplayName='{1}'", IdentityName(), DisplayName);

			WebSvcConnect rslt;

			using (LockerFactory.GetLocker(TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
				// Creation and SetComputedProps both run under the locker keyed by the schema and
				// "CreateWebSvcConnect".
				rslt = ODataHelper.GetIConnectorMgr(_Context).CreateWebSvc(GetRequestInfo(), DisplayName, Comment, Active);
				rslt.SetComputedProps();
			}

            // Changes are saved after the locker is released, with false passed to SaveChanges.
            _Context.SaveChanges(false);


			return Ok(ODataHelper.AsQueryable(rslt));
		}

		//
		// CreateEmailInInstance
		//
		[HttpPost]
		public IHttpActionResult CreateEmailInInstance(ODataActionParameters parameters) {
			var DisplayName = (string) parameters["DisplayName"];
			var Comment = (string) parameters["Comment"];
			var Active = (bool) parameters["Active"];

			// The request info is captured once, before the lock, and then handed to the manager
			// inside it.
			var reqInfo = GetRequestInfo();

			Log.OData.DebugFormat("[{0}] CreateEmailInInstance request: DisplayName='{1}'", IdentityName(), DisplayName);

			EmailInInstance rslt;

			using (LockerFactory.GetLocker(TypeSchema, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
				// Same sequence as CreateWebSvcConnect: create, then set computed properties under
				// the lock, then save outside it.
				rslt = ODataHelper.GetIConnectorMgr(_Context).CreateEmailInInstance(reqInfo, DisplayName, Comment, Active);
				rslt.SetComputedProps();
			}

            _Context.SaveChanges(false);


			return Ok(ODataHelper.AsQueryable(rslt));
		}

		public override EntitySchema TypeSchema {
			get { return IConnectInstance.Schema; }
		}

		////
		public IConnectInstanceController(IEntitiesHandler handler) : base(handler) {
			Initialize_IConnectInstanceController();
		}

		private void Initialize_IConnectInstanceController() {
			// Set in the constructor, so it is in place before any request handler runs.
			IsPolicyReadOnly = false;
		}

		//
		// GetMyRoleRestriction
		//
		[EnableQuery]
		public RoleAssignment GetMyRoleRestriction([FromODataUri] Int64 key) {
			// The key is resolved first, then the restriction is fetched and its read access
			// checked, and computed properties are set last.
			var pE = GetEntityOrThrow(key);
			RoleAssignment rslt = pE.GetMyRoleRestriction();

			CheckReadOrThrow<RoleAssignment>(rslt);

			BaseEntity.SetComputedProps(rslt);

			return rslt;
		}
	}

	//
	// WebSvcConnectController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class WebSvcConnectController : AuthorizedController<WebSvcConnect> {
		//// Doesn't have a public entity set.
		public override IQueryable<WebSvcConnect> Get() {
			// Collection reads of this type are redirected to IConnectInstance.Get.
			IConnectInstanceController.ThrowUseIConnectInstance(TypeSchema.ClassName, "Get");	// "No WebSvcConnect.Get;
			return null;
		}
		protected override bool BeforeDeleteEntity(WebSvcConnect entity) {
			// Uses the shared rule, so a WebSvcConnect with an ID at or below NullID cannot be
			// deleted.
			return IConnectInstanceController.IsDeletePossible(entity);
		}

		public override IHttpActionResult Patch(Int64 key, Delta<WebSvcConnect> patch) {
			// Negative keys take the built-in path, which skips base.Patch and BeforeEntityUpdate.
			// Any other key, including 0, goes to base.Patch. For example, key -3 goes through
			// this branch, and key 7 goes to base.Patch.
			if (key < 0) {
				// Built-ins only accept changes of Active and MyRoleRestriction.
				WebSvcConnect pE = GetEntityOrThrow(key);

				// Using a "zombie" clone to inspect the values loaded from the payload.
				if (patch != null) {
					// Only Active and MyRoleRestriction_ID are read back from the clone, so any
					// other field in the payload has no effect on a built-in.
					WebSvcConnect _temp = _Context.GetCtx().CreatePrivateEntity<WebSvcConnect>();
					BaseEntity.CopyData(_temp, pE, false);	// Copy back derived types too (for built-ins).
					patch.Patch(_temp);	// Apply patch on zombie clone (overwrite only values found in payload).
					// Copy back allowed values.
					pE.Active = _temp.Active;
					RoleAssignment _tempL = null;
					// If the restriction ID is NullID, or the lookup yields null, pE ends up with
					// NullID, so only an ID that resolves to a RoleAssignment is stored.
					if (_temp.MyRoleRestriction_ID != WellKnownIDs.NullID) {
						_tempL = _Context.GetCtx().GetEntity<RoleAssignment>(_temp.MyRoleRestriction_ID);
					}

					pE.MyRoleRestriction_ID = _tempL?.ID ?? WellKnownIDs.NullID;

					var eAct = pE.Active ? "enabled" : "disabled";
					var eRest = _tempL?.ToStringD() ?? "none";
					Log.OData.InfoFormat("[{0}] {1} {2} (Restriction: {3}).", IdentityName(), pE.ToStringD(), eAct, eRest);
					// License status is refreshed after Active may have changed, and computed
					// properties are set before the save.
					ODataHelper.GetIConnectorMgr(_Context).RefreshLicStatus();
					pE.SetComputedProps();

                    _Context.SaveChanges(false);
				}


				// With a null patch nothing is changed or saved, and the loaded entity is returned
				// as updated.
				return Updated(pE);
			} else return base.Patch(key, patch);
		}

		//// Validation of non built-ins.
		protected override bool BeforeEntityUpdate(WebSvcConnect Update, WebSvcConnect OriginalEntity, Delta<WebSvcConnect> Patch = null) {
			// Built-ins never reach this method, because Patch handles negative keys itself, so a
			// positive original ID is expected here. If the assert returns false, the update is
			// refused.
			if (!Log.OData.DbgAssert(OriginalEntity.ID > 0, "Should not execute this for built-in ")) return false; // Always PATCH
			// The restriction is looked up from the incoming update, not from the stored entity.
			var ra = _Context.GetCtx().GetEntity<RoleAssignment>(Update.MyRoleRestriction_ID);
			// With wildcard mode on and UnlimitedMode true, a restriction that doesn't resolve is
			// an error. Any UnlimitedMode value other than true instead requires
			// IsAnENDUSERAccount to accept the restriction.
			if (Update.WildcardMode == true) {
				// Wildcard mode needs a role restriction in Unlimited mode, an END USER account otherwise.
				if (Update.UnlimitedMode == true && ra == null) CtrlHelper.ThrowWebAPIError("Invalid Wildcard mode settings!");
				if (Update.UnlimitedMode != true && !WellKnownIDs.IsAnENDUSERAccount(ra)) CtrlHelper.ThrowWebAPIError("Invalid Wildcard mode settings!");
			} else if (string.IsNullOrEmpty(Update.SourceIP)) {
				// Without wildcard mode a SourceIP is required, so a null or empty value is
				// rejected.
				CtrlHelper.ThrowWebAPIError("Source IP value missing!");
			}
			return base.BeforeEntityUpdate(Update, OriginalEntity, Patch);
		}
		protected override void EntityUpdated(WebSvcConnect Update, WebSvcConnect updatedEntity, Delta<WebSvcConnect> Patch = null) {
			// License status is refreshed before the base EntityUpdated hook runs, on every
			// successful update of a non-built-in.
			ODataHelper.GetIConnectorMgr(_Context).RefreshLicStatus();
			base.EntityUpdated(Update, updatedEntity, Patch);
		}

		public override EntitySchema TypeSchema {
			get { return WebSvcConnect.Schema; }
		}

		////
		public WebSvcConnectController(IEntitiesHandler handler) : base(handler) {
			Initialize_WebSvcConnectController();
		}

		private void Initialize_WebSvcConnectController() {
			IsPolicyReadOnly = false;	// For Patch
		}

		//
		// GetMyRoleRestriction
		//
		[EnableQuery]
		public RoleAssignment GetMyRoleRestriction([FromODataUri] Int64 key) {
			var pE = GetEntityOrThrow(key);
			RoleAssignment rslt = pE.GetMyRoleRestriction();

			CheckReadOrThrow<RoleAssignment>(rslt);

			BaseEntity.SetComputedProps(rslt);

			return rslt;
		}
	}

	//
	// EmailInInstanceController
	//
	[AllowRole(Roles = "ConnectEditor")]
	public class EmailInInstanceController : AuthorizedController<EmailInInstance> {
		//// Doesn't have a public entity set.
		public override IQueryable<EmailInInstance> Get() {
			// Collection reads of this type are redirected to IConnectInstance.Get.
			IConnectInstanceController.ThrowUseIConnectInstance(TypeSchema.ClassName, "Get");	// "No EmailInInstance.Get;
			return null;
		}
		protected override bool BeforeDeleteEntity(EmailInInstance entity) {
			// Uses the same built-in delete rule as WebSvcConnect.
			return IConnectInstanceController.IsDeletePossible(entity);
		}

		protected override void EntityUpdated(EmailInInstance Update, EmailInInstance updatedEntity, Delta<EmailInInstance> Patch = null) {
			// There is no BeforeEntityUpdate override in this class, so updates get only the base
			// validation, and license status is refreshed afterwards.
			ODataHelper.GetIConnectorMgr(_Context).RefreshLicStatus();
			base.EntityUpdated(Update, updatedEntity, Patch);
		}

		public override EntitySchema TypeSchema {
			get { return EmailInInstance.Schema; }
		}

		////
		public EmailInInstanceController(IEntitiesHandler handler) : base(handler) {
			Initialize_EmailInInstanceController();
		}

		private void Initialize_EmailInInstanceController() {
			// Cleared so that updates and deletes through this controller stay allowed.
			IsPolicyReadOnly = false;
		}

		//
		// GetMyRoleRestriction
		//
		[EnableQuery]
		public RoleAssignment GetMyRoleRestriction([FromODataUri] Int64 key) {
			// Same sequence as the other GetMyRoleRestriction functions: resolve the key, fetch
			// the restriction, check read access, then set computed properties.
			var pE = GetEntityOrThrow(key);
			RoleAssignment rslt = pE.GetMyRoleRestriction();

			CheckReadOrThrow<RoleAssignment>(rslt);

			BaseEntity.SetComputedProps(rslt);

			return rslt;
		}
	}
}
