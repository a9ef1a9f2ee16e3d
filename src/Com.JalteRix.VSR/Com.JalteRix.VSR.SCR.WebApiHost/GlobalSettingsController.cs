/*
 * Exposes the single GlobalSettings record through OData. Reads return at most one entity, and
 * deletes are refused. A patch is applied to a copy, the stored entity and that copy go to the
 * ISystem service, and the context is then saved. A caller with an identity reads a copy whose
 * DisplayName is set to their own name. The SettingsControl action, registered with the model
 * builder at startup, passes a command, a number and a data string to ISystem only for the
 * built-in admin on a local request. Patch and SettingsControl each run their core step inside a
 * locker keyed by this schema and the method name.
 */
using System;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Microsoft.AspNet.OData;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Microsoft.AspNet.OData.Routing;
using System.Net.Http;
using Microsoft.AspNet.OData.Extensions;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using Microsoft.AspNet.OData.Query;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    public class GlobalSettingsController : AuthorizedController<GlobalSettings>
    {
        /// <summary>
        /// The OData layer applies these options to the queryable of at most one element returned
        /// below, so $filter or $top can still reduce it to zero results.
        /// </summary>
        [EnableQuery(AllowedQueryOptions =
            AllowedQueryOptions.Filter | AllowedQueryOptions.Expand | AllowedQueryOptions.Select |
            AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip |
            AllowedQueryOptions.Count | AllowedQueryOptions.Format | AllowedQueryOptions.SkipToken |
            AllowedQueryOptions.DeltaToken)]
        public override IQueryable<GlobalSettings> Get()
        {
            // Only the first entity from the base query is kept; if there is none,
            // AsQueryable(null) below yields an empty collection.
            var entity = base.Get().FirstOrDefault();
            // Post-process results entity
            if (entity != null && Identity() != null)
            {
                // The caller's name goes on a fresh copy, so the entity from base.Get() keeps its
                // own DisplayName.
                GlobalSettings copy = new GlobalSettings();
                BaseEntity.CopyData(copy, entity);
                copy.DisplayName = IdentityName();
                entity = copy;
            }

            return ODataHelper.AsQueryable(entity);
        }

        protected override GlobalSettings GetEntityByKey(long key)
        {
            // The key is ignored: any key resolves through Get() to the singleton, with the
            // caller's DisplayName, or to null when none exists.
            return Get().FirstOrDefault();
        }

        /// <summary>
        /// ScriptRunner intercepts the default behavior to suppress raising a 404 error.
        /// </summary>
        protected override bool BeforeDeleteEntity(GlobalSettings entity)
        {
            // Deleting the singleton is always rejected with a Web API error.
            CtrlHelper.ThrowWebAPIError("Can't delete GlobalSettings singleton.");
            return false;
        }

        [HttpPatch]
        public override IHttpActionResult Patch(long key, global::Microsoft.AspNet.OData.Delta<GlobalSettings> patch)
        {
            // Times the whole patch; Elapsed is written to the completion log line.
            var rt = new ASRuntime();

            // Reads the stored singleton straight from the context rather than through Get(), so
            // the patch targets the stored entity and not the DisplayName copy.
            var entity = _Context.GetCtx().GetEntities<GlobalSettings>(false).FirstOrDefault();
            if (entity == null)
                CtrlHelper.ThrowHttpError("No such entity: GlobalSettings", HttpStatusCode.NotFound, "");

            RequestInfo reqInfo = GetRequestInfo();
            Log.OData.InfoFormat("[{0}]: GlobalSettings.PatchEntity request for {1}...", IdentityName(), entity);

            // The existence check comes first, so a missing entity yields 404 before any 403 for a
            // non-admin caller.
            if (!reqInfo.Roles.IsAdminRole())
                CtrlHelper.ThrowForbiddenError(string.Format("'{0}': This operation requires full Admin access.", IdentityName()), AppStrings.PermissionDenied);

            // A null patch skips the change, but the context is still saved and the entity is
            // still returned as updated.
            if (patch != null)
            {
                using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name,
                    1, 5))
                {
                    // The delta is applied to a detached copy, so only ChangeGlobalSettings, which
                    // receives both the stored and the patched values, changes the stored entity.
                    GlobalSettings zombie = new GlobalSettings();
                    BaseEntity.CopyData(zombie, entity);

                    patch.Patch(zombie);

                    ODataHelper.GetISystem(_Context).ChangeGlobalSettings(entity, zombie);
                }
            }
            // Runs after the locker is disposed, and also when patch is null.
            _Context.SaveChanges(false);

            Log.OData.InfoFormat("[{0}]: {1} changed ({2}).", IdentityName(), entity, rt.Elapsed);
            // Returns the stored entity, not the patched copy.
            return base.Updated(entity);
        }

        /// <summary>
        /// Adds one collection-bound action, SettingsControl, with three parameters, and returns 1
        /// so ODataHelper can total the actions; new hides the base class's static method of the
        /// same name.
        /// </summary>
        internal static new int RegisterActions(Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder modelBuilder)
        {
            int registered = 0; // Count the number of Actions registered.

            var settingsControlFunc = modelBuilder.EntityType<GlobalSettings>().Collection.Action("SettingsControl");
            settingsControlFunc.Parameter<string>("Command");
            settingsControlFunc.Parameter<int>("Number");
            settingsControlFunc.Parameter<string>("Data");
            settingsControlFunc.ReturnsCollectionFromEntitySet<GlobalSettings>("GlobalSettings");
            registered++;

            Log.OData.InfoFormat("GlobalSettingsController: {0} OData actions registered.", registered);
            return registered;
        }

        [LocalOnly, AllowRole(Roles = "LicEditor")]
        [HttpPost]
        public IHttpActionResult SettingsControl(ODataActionParameters parameters)
        {
            // Missing parameters fall back to an empty Command, Number 0 and empty Data.
            string Command = GetParamOptional<String>(parameters, "Command", "");
            int Number = GetParamOptional<int>(parameters, "Number", 0);
            string Data = GetParamOptional<string>(parameters, "Data", "");
            RequestInfo reqInfo = GetRequestInfo();

            // Logged at warning level before any permission check, so refused attempts are
            // recorded too.
            Log.OData.WarnFormat("[{0}] SettingsControl request: Command='{1}', Number = {2}, Data = '{3}'",
                IdentityName(), Command, Number, Data);

            string prefix = string.Format("'{0}': This operation requires local full Admin access.", IdentityName());
            // The built-in admin check runs first; a built-in admin calling remotely still gets
            // the separate remote-denied error.
            if (!reqInfo.Roles.IsTheBuiltinAdmin())
                CtrlHelper.ThrowForbiddenError(string.Format("{0} {1}", prefix, reqInfo.Roles.AccountNames), prefix);
            if (!reqInfo.IsLocal)
                CtrlHelper.ThrowForbiddenError(string.Format("{0} Remote execution denied.", prefix), prefix);

            RawData result;
            // The service call runs under the locker, which is released before the response is
            // built.
            using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name,
                1, 5))
            {
                result = ODataHelper.GetISystem(_Context).SettingsControl(reqInfo, Command, Number, Data);
            }

            return Ok(ODataHelper.AsQueryable(result));
        }

        /// <summary>
        /// Also used as the key for the lockers in Patch and SettingsControl.
        /// </summary>
        public override EntitySchema TypeSchema
        {
            get { return Com.JalteRix.VSR.Base.ModelData.GlobalSettings.Schema; }
        }

        public GlobalSettingsController(IEntitiesHandler handler) : base(handler)
        {
            Initialize_GlobalSettingsController();
        }

        private void Initialize_GlobalSettingsController()
        {
            // Lets the base controller accept writes; deletes are still refused in
            // BeforeDeleteEntity.
            IsPolicyReadOnly = false;  // Allow Patch/Put/Post
        }
    }
}
