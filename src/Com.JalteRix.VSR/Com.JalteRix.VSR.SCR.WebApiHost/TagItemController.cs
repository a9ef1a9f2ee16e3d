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
using Microsoft.AspNet.OData.Builder;
using Odata = Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;
using Microsoft.AspNet.OData.Extensions;

namespace Com.JalteRix.VSR.SCR.WebApiHost {

	/// <summary>
	/// Editing needs TagEditor. The read and create actions below override this with Everyone.
	/// </summary>
	[AllowRole(Roles = "TagEditor")]
	public class TagItemController : AuthorizedController<TagItem> {

		// PATCH/PUT: api/TagItem(key)
		/// <summary>
		/// IMPORTANT: the built-in tags with an ID below WellKnownIDs.NullID can't be changed.
		/// </summary>
		/// <param name="key"></param>
		/// <param name="patch"></param>
		/// <returns></returns>
		[HttpPatch]
		public override IHttpActionResult Patch([FromODataUri] long key, Delta<TagItem> patch) {
			ASRuntime MethodRT = new ASRuntime();
			// Built-in tags are rejected before any lookup.
			if (key < WellKnownIDs.NullID)
				CtrlHelper.ThrowWebAPIError("Can't change built-in TagItem.");
			TagItem Original = GetEntityOrThrow(key);

			if (patch != null) {
				// IApply dirty fields as a secondary step
				TagItem Update = new TagItem();
				BaseEntity.CopyData(Update, Original); // copies all, but no sync backlinks
				patch.Patch(Update);

				String OldName = Original.DisplayName;
				String NewName = Update.DisplayName;
				// False means the name is already taken. In that case nothing is saved and an
				// error is thrown.
				if (ODataHelper.GetISystem(_Context).UNSYNC_ChangeTagName(Original, NewName) == true)
					_Context.SaveChanges();
				else
					CtrlHelper.ThrowWebAPIError("TagItem with this name does already exist.");
				Log.OData.InfoFormat("[{0}] {1} changed ('{2}' -> '{3}', {4}).",
					IdentityName(), Original, OldName, NewName, MethodRT.Elapsed);
			}
			// With no patch, the unchanged entity is returned.
			return Updated(Original);
		}

		// DELETE: api/TagItem(key)
		/// <summary>
		/// IMPORTANT: the built-in tags with an ID below WellKnownIDs.NullID can't be deleted.
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		[HttpDelete]
		public override IHttpActionResult Delete([FromODataUri] long key) {
			ASRuntime MethodRT = new ASRuntime();
			if (key < WellKnownIDs.NullID)
				CtrlHelper.ThrowWebAPIError("Can't delete built-in TagItem.");
			TagItem DelEntity = GetEntityOrThrow(key);
			// A false result skips SaveChanges. The response is 204 either way.
			if (ODataHelper.GetISystem(_Context).UNSYNC_DeleteTagItem(DelEntity) == true)
				_Context.SaveChanges();
			Log.OData.InfoFormat("[{0}] {1} deleted ({2}).",
				IdentityName(), BaseEntity.DbgStringDisplay(DelEntity), MethodRT.Elapsed);
			return StatusCode(HttpStatusCode.NoContent);
		}
		// purpose is to register this controller action names in MetaData
		internal static int RegisterActions(ODataConventionModelBuilder modelBuilder) {
			// Action names must match the controller method names, and "DisplayNames" must match
			// the key read in CreateTagItems. The count starts at 1 for this action.
			var unsyncAction = modelBuilder.EntityType<TagItem>().Collection.Action("CreateTagItems");
			unsyncAction.CollectionParameter<string>("DisplayNames");
			unsyncAction.ReturnsCollectionFromEntitySet<TagItem>("TagItem");
			int ActionsRegistered = 1;
			// actions that are on the TagItem collection: path is TagItem/<ActionName>
			modelBuilder.EntityType<TagItem>().Collection.Action("GetActionTagItems").ReturnsCollectionFromEntitySet<TagItem>("TagItem");
			++ActionsRegistered;
			modelBuilder.EntityType<TagItem>().Collection.Action("GetScriptTagItems").ReturnsCollectionFromEntitySet<TagItem>("TagItem");
			++ActionsRegistered;
			modelBuilder.EntityType<TagItem>().Collection.Action("GetTargetTagItems").ReturnsCollectionFromEntitySet<TagItem>("TagItem");
			++ActionsRegistered;
			modelBuilder.EntityType<TagItem>().Collection.Action("GetCredentialTagItems").ReturnsCollectionFromEntitySet<TagItem>("TagItem");
			++ActionsRegistered;
			modelBuilder.EntityType<TagItem>().Collection.Action("GetQueryTagItems").ReturnsCollectionFromEntitySet<TagItem>("TagItem");
			++ActionsRegistered;

			Log.OData.InfoFormat("TagItemsController: {0} OData actions registered.", ActionsRegistered);
			return ActionsRegistered;
		}

		/// <summary>
		/// Everyone overrides the class-level TagEditor role for this action.
		/// </summary>
		[HttpPost]
		[AllowRole(Roles = "Everyone")]
		/// <summary>
		/// Create new Tags for the given names.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public IHttpActionResult CreateTagItems(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			IEnumerable<string> parameterDisplayNames = parameters["DisplayNames"] as IEnumerable<string>;
			String displayNames = String.Join(", ", parameterDisplayNames);
			Log.OData.InfoFormat("[{0}] CreateTagItems request: '{1}'",
				IdentityName(), displayNames);

			// method grants all IDs for the given names, including already existing ones.
			var newTagItems = ODataHelper.GetISystem(_Context).UNSYNC_GrantTagItems(parameterDisplayNames);
			_Context.SaveChanges();
			Log.OData.InfoFormat("[{0}] {1} TagItem instances created ('{2}', {3}).",
				IdentityName(), newTagItems.Count(), displayNames, MethodRT.Elapsed);
			return Ok(newTagItems.AsQueryable());
		}

		/// <summary>
		/// The type argument selects the entity type whose tags are returned.
		/// </summary>
		private List<TagItem> GetTagItems<EntityType>() where EntityType : BaseEntity, IIDListTags => ODataHelper.GetISystem(_Context).UNSYNC_GetTagItems<EntityType>().ToList();

		[HttpPost]
		[AllowRole(Roles = "Everyone")]
		/// <summary>
		/// Get all TagItems for actions.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public IHttpActionResult GetActionTagItems(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			// Unlike the other lists, action tags depend on the caller's request info.
			var tags = ODataHelper.GetISystem(_Context).UNSYNC_GetActionTagItems(GetRequestInfo()).ToList(); ;
			Log.OData.InfoFormat("[{0}] {1} Action TagItem instances ({2}).",
				IdentityName(), tags.Count(), MethodRT.Elapsed);
			return Ok(tags.AsQueryable());
		}

		[HttpPost]
		[AllowRole(Roles = "Everyone")]
		/// <summary>
		/// Get all TagItems for the Credential type.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public IHttpActionResult GetCredentialTagItems(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			var tags = GetTagItems<UserCredentials>();
			Log.OData.InfoFormat("[{0}] {1} Credential TagItem instances ({2}).",
				IdentityName(), tags.Count(), MethodRT.Elapsed);
			return Ok(tags.AsQueryable());
		}

		[HttpPost]
		[AllowRole(Roles = "Everyone")]
		/// <summary>
		/// Get all TagItems for the Script type.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public IHttpActionResult GetScriptTagItems(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			var tags = GetTagItems<ScriptSpec>();
			Log.OData.InfoFormat("[{0}] {1} Script TagItem instances ({2}).",
				IdentityName(), tags.Count(), MethodRT.Elapsed);
			return Ok(tags.AsQueryable());
		}

		[HttpPost]
		[AllowRole(Roles = "Everyone")]
		/// <summary>
		/// Get all TagItems for the Target type.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public IHttpActionResult GetTargetTagItems(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			var tags = GetTagItems<Target>();
			Log.OData.InfoFormat("[{0}] {1} Target TagItem instances ({2}).",
				IdentityName(), tags.Count(), MethodRT.Elapsed);
			return Ok(tags.AsQueryable());
		}

		[HttpPost]
		[AllowRole(Roles = "Everyone")]
		/// <summary>
		/// Get all TagItems for the Query type.
		/// </summary>
		/// <param name="parameters"></param>
		/// <returns></returns>
		public IHttpActionResult GetQueryTagItems(ODataActionParameters parameters) {
			ASRuntime MethodRT = new ASRuntime();
			var tags = GetTagItems<ISelection>();
			Log.OData.InfoFormat("[{0}] {1} Query TagItem instances ({2}).",
				IdentityName(), tags.Count(), MethodRT.Elapsed);
			return Ok(tags.AsQueryable());
		}

		public TagItemController(IEntitiesHandler handler) : base(handler) {
		}

		//std: derived classes have 'override' everywhere
		public override EntitySchema TypeSchema { get { return TagItem.Schema; } }
	}
}
