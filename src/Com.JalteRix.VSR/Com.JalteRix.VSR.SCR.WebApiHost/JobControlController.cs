/*
 * Serves JobControl entities over OData under an owner-only policy. Single lookups return a clone
 * with Details fetched from the system service instead of the stored entity. The GetMyReports
 * action is registered with the model builder at startup. It lists the job controls of one
 * ActionContext or, when ActionID is the null ID, all job controls, and in both cases it keeps
 * only those the caller may read as owner. Each navigation method loads a JobControl by key,
 * follows one link, checks read access on the linked entity and sets its computed properties
 * before returning it.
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
using System.Collections.Generic;
using Microsoft.AspNet.OData.Extensions;
using System.Linq;
using System.Web.Http;
using System.Linq.Expressions;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
	[AllowBasicAuth]
    public class JobControlController : AuthorizedController<JobControl>
	{
        /// <summary>
        /// A null lookup result passes through as null; a found entity is replaced by a clone with
        /// Details filled in, so callers never modify the stored one.
        /// </summary>
        protected override JobControl GetEntityByKey(long key)
        {
            var result = base.GetEntityByKey(key);
            if (result == null)
                return null;
            return ODataHelper.GetJobControlDetailsZombie(_Context, result); // Obtain/Update Details - is read-only
        }

        /// <summary>
        /// Registers the OData actions on this entity.
        /// </summary>
        internal static new int RegisterActions(Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder modelBuilder)
        {
            int registered = 0; // Count the number of Actions registered.

            // Despite the variable name, the action added is GetMyReports, bound to the JobControl
            // collection and taking a long ActionID.
            var getComponentsFunc = modelBuilder.EntityType<JobControl>().Collection.Action("GetMyReports");
            getComponentsFunc.Parameter<long>("ActionID");
            getComponentsFunc.ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            registered++;

            Log.OData.InfoFormat("JobControlController: {0} OData actions registered.", registered);
            return registered;
        }

        [HttpPost]
        [AllowRole(Roles ="Everyone")]
        public IHttpActionResult GetMyReports(ODataActionParameters parameters)
        {
            var rt = new ASRuntime();

            // ActionID is required and read by direct indexing and cast, so a missing key or a
            // value that is not a long throws here instead of defaulting.
            long actionId = (long)parameters["ActionID"];
            var reqInfo = GetRequestInfo();
            ActionContext actionContext = null;

            // The null ID means no context filter. Any other ID must name an existing
            // ActionContext that the caller can see as owner; otherwise a not-found or forbidden
            // error is raised.
            if (actionId != WellKnownIDs.NullID)
            {
                actionContext = _Context.GetCtx().GetEntity<ActionContext>(actionId);
                if (actionContext == null)
                    CtrlHelper.ThrowNotFoundError("No such entity: " + BaseEntity.DbgString<ActionContext>(actionId));

                if (!reqInfo.Roles.IsOwnerVisible(actionContext))
                    CtrlHelper.ThrowForbiddenError("Not authorized", AppStrings.PermissionDenied);
            }

            IEnumerable<JobControl> jobControls;
            // actionContext is non-null only when a valid, visible ID was given.
            if (actionContext != null)
                jobControls = actionContext.GetMyJobControls();
            else
                jobControls = _Context.GetCtx().GetEntities<JobControl>(false);
        
            // Owner filtering applies on both branches, so even the all-entities path returns only
            // what the caller may read. ToList evaluates it once for both the logged count and the
            // response.
            var query = FilterReadForOwner(jobControls).ToList();

            Log.OData.InfoFormat("[{0}] GetMyReports {1} {2} instances ({3}).",
                IdentityName(), query.Count, TypeSchema.ClassName, rt.Elapsed);
            return Ok(query.AsQueryable());
        }

        public override EntitySchema TypeSchema
        {
            get { return JobControl.Schema; }
        }

        public JobControlController(IEntitiesHandler handler) : base(handler)
		{
            Initialize_JobControlController();
		}

        private void Initialize_JobControlController()
        {
            // Turns on the base controller's owner-only policy for this entity type.
            IsPolicyOwnerOnly = true; // Use this policy only for JobControl
        }

        /// <summary>
        /// Fetch the linked owning ActionContextItem
        /// </summary>
        [EnableQuery]
        public ActionContextItem GetMyContext([FromODataUri] long key)
        {
            // GetEntityOrThrow covers a missing key. Read access is then checked on the linked
            // entity itself, not just on the JobControl, before its computed properties are set.
            var result = GetEntityOrThrow(key).GetMyContext();
            CheckReadOrThrow(result);
            BaseEntity.SetComputedProps(result);
            return result;
        }

        /// <summary>
        /// Fetch the TargetItem used by this JobControl.
        /// </summary>
        [EnableQuery]
        public TargetItem GetMyUsedTarget([FromODataUri] long key)
        {
            // Same steps as GetMyContext, following the used target link.
            var result = GetEntityOrThrow(key).GetMyUsedTarget();
            CheckReadOrThrow(result);
            BaseEntity.SetComputedProps(result);
            return result;
        }


        /// <summary>
        /// Fetch the UserCredentials used by this JobControl.
        /// </summary>
        [EnableQuery]
        public UserCredentials GetMyUsedUserCredentials([FromODataUri] long key)
        {
            // Same steps as GetMyContext, following the used credentials link.
            var result = GetEntityOrThrow(key).GetMyUsedUserCredentials();
            CheckReadOrThrow(result);
            BaseEntity.SetComputedProps(result);
            return result;
        }

        /// <summary>
        /// Fetch the ScriptProxy (Detail Report Object) executed by this JobControl.
        /// </summary>
        [EnableQuery]
        public ScriptProxy GetMyScriptProxy([FromODataUri] long key)
        {
            // Same steps as GetMyContext, following the script proxy link.
            var result = GetEntityOrThrow(key).GetMyScriptProxy();
            CheckReadOrThrow(result); 
            BaseEntity.SetComputedProps(result);
            return result;
        }

        /// <summary>
        /// Fetch the SelectionQuery expression used by this JobControl.
        /// </summary>
        [EnableQuery]
        public SelectionQuery GetMyQuery([FromODataUri] long key)
        {
            // Same steps as GetMyContext, following the selection query link.
            var result = GetEntityOrThrow(key).GetMyQuery();
            CheckReadOrThrow(result);
            BaseEntity.SetComputedProps(result);
            return result;
        }
    }

}
