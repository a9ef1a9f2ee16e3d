/*
 * Serves the OData actions of the script library. RegisterActions adds four action names to the
 * model builder at startup, and each POST method below answers the name routed to it. Reads go
 * through FilterReadForOwner before they are returned. The owner change runs inside a lock keyed
 * by TypeSchema and the method's name. The admin checks run before the entity is looked up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    /// <summary>
    /// The scripts of the script library.
    /// </summary>
    [AllowRole(Roles = "ScriptEditor")]
    public class ScriptRefController : AuthorizedController<ScriptRef>
    {
        // purpose is to register this controller action names in MetaData
        internal static int RegisterActions(ODataConventionModelBuilder modelBuilder)
        {
            // Counted by hand, one per Action call, so this returns 4 and logs that count.
            int actionCount = 0;
            // Bound to the collection, so the path is ScriptRef/ReloadScriptLibrary with no key;
            // the three below are bound to one entity and take ScriptRef(key).
            modelBuilder.EntityType<ScriptRef>().Collection.Action("ReloadScriptLibrary").ReturnsCollectionFromEntitySet<ScriptRef>("ScriptRef");
            actionCount++;
            modelBuilder.EntityType<ScriptRef>().Action("GetScriptJobControls").ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            actionCount++;
            modelBuilder.EntityType<ScriptRef>().Action("GetScriptUsedBy").ReturnsCollectionFromEntitySet<EntityInfo>("EntityInfo");
            actionCount++;
            // NewOwner has to be declared here so that ChangeScriptOwner finds it in its
            // ODataActionParameters.
            ActionConfiguration ownerAction = modelBuilder.EntityType<ScriptRef>().Action("ChangeScriptOwner");
            ownerAction.Parameter<long>("NewOwner");
            ownerAction.ReturnsCollectionFromEntitySet<ScriptRef>("ScriptRef");
            actionCount++;

            Log.OData.InfoFormat("ScriptRefController: {0} OData actions registered.", actionCount);
            return actionCount;
        }

        [HttpPost]
        public IHttpActionResult ReloadScriptLibrary(ODataActionParameters parameters)
        {
            // Started first so that the logged elapsed time covers both the reload and the read.
            ASRuntime rt = new ASRuntime();
            GetRequestInfo();
            ODataHelper.GetISystem(_Context).ReloadScriptLibrary();
            // The read runs after the reload, so the response lists the reloaded scripts, limited
            // to those the caller may read.
            var scripts = FilterReadForOwner(_Context.GetCtx().GetEntities<ScriptRef>()).ToList();
            BaseEntity.SetComputedProps(scripts);
            Log.OData.InfoFormat("[{0}] Script library reloaded: {1} scripts ({2}).", IdentityName(), scripts.Count, rt.Elapsed);
            return Ok(scripts.AsQueryable());
        }

        [HttpPost]
        public IHttpActionResult GetScriptJobControls([FromODataUri] long key, ODataActionParameters parameters)
        {
            ScriptProxy proxy = GetEntityOrThrow(key).GetMyScriptProxy();
            // A script without a proxy yields an empty collection rather than an error.
            var jobs = FilterReadForOwner(proxy != null ? proxy.GetMyJobControls() : new List<JobControl>()).ToList();
            BaseEntity.SetComputedProps(jobs);
            Log.OData.InfoFormat("[{0}] GetScriptJobControls {1} instances.", IdentityName(), jobs.Count);
            return Ok(jobs.AsQueryable());
        }

        [HttpPost]
        public IHttpActionResult GetScriptUsedBy([FromODataUri] long key, ODataActionParameters parameters)
        {
            RequestInfo req = GetRequestInfo();
            // The admin check comes before the lookup, so a non-admin is refused before the key is
            // resolved.
            ODataHelper.RequireAdmin(req);
            List<EntityInfo> usedBy = ODataHelper.GetISystem(_Context).GetUsedBy(req, GetEntityOrThrow(key)).ToList();
            Log.OData.InfoFormat("[{0}] GetScriptUsedBy {1} instances.", IdentityName(), usedBy.Count);
            return Ok(usedBy.AsQueryable());
        }

        [HttpPost]
        public IHttpActionResult ChangeScriptOwner([FromODataUri] long key, ODataActionParameters parameters)
        {
            RequestInfo req = GetRequestInfo();
            ODataHelper.RequireFullAdmin(req);
            ScriptRef me = GetEntityOrThrow(key);
            long NewOwner = GetParamRequired(parameters, "NewOwner", 0L);
            // MethodBase.GetCurrentMethod().Name gives ChangeScriptOwner, so this lock is shared
            // only with other calls of this action on the ScriptRef schema.
            using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name))
            {
                ODataHelper.GetISystem(_Context).ChangeOwner<ScriptRef>(req, me, NewOwner);
            }
            return Ok(ODataHelper.AsQueryable(me));
        }

        public override EntitySchema TypeSchema => ScriptRef.Schema;

        public ScriptRefController(IEntitiesHandler handler) : base(handler)
        {
            IsPolicyOwnerOnly = true;
        }
    }
}
