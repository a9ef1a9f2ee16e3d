/*
 * An OData Web API controller for ActionContextItem entities that declares its custom actions on
 * the model builder and implements each one as a POST handler. Most handlers follow the same path:
 * load the entity by key, build a RequestInfo, call the action manager from ODataHelper inside a
 * locker keyed by TypeSchema and the handler's method name, call SaveChanges after the locker is
 * released, and return the result as a queryable. The names passed to RegisterActions must match
 * the handler method names and the parameter keys the handlers read, or the routed calls will not
 * line up. A second group of EnableQuery getters follows navigation properties from a loaded
 * action and checks read access before returning.
 */
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData.Routing;
using System.Reflection;
using ParameterInfo = Com.JalteRix.VSR.Base.ModelData.ParameterInfo;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    /// <summary>
    /// The class-level AllowRole names ActionEditor. Handlers that carry their own AllowRole
    /// attribute also name ActionOperator, while handlers without one carry only the class
    /// attribute.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "Generated code.")]
    [AllowRole(Roles="ActionEditor")]
    public class ActionContextItemController : AuthorizedController<ActionContextItem>
    {
        #region generated

        /// <summary>
        /// Declares 17 actions on the ActionContextItem entity type and returns that count. Actions
        /// registered through Collection.Action bind to the entity set, so their handlers take no
        /// key. All other actions bind to a single entity, so their handlers take a [FromODataUri]
        /// key.
        /// </summary>
        internal static int RegisterActions(ODataConventionModelBuilder modelBuilder)
        {
            // Incremented once after each registration. The log line and the return value report
            // this count, so a newly added action needs its own increment to keep the count
            // accurate.
            int actionCount = 0;

            // Bound to the collection because the action creates a new entity, so there is no key
            // to address. CreateAction reads each of these five parameters with a direct cast.
            ActionConfiguration action1 = modelBuilder.EntityType<ActionContextItem>().Collection.Action("CreateAction");
            action1.Parameter<string > ("Title");
            action1.Parameter<long > ("OwnerID");
            action1.Parameter<string > ("Comment");
            action1.Parameter<long > ("ScriptID");
            // IDLIST_Tags is declared as one string rather than a collection, and the handler
            // passes it through unchanged.
            action1.Parameter<string > ("IDLIST_Tags");
            action1.ReturnsCollectionFromEntitySet<ActionContextItem>("ActionContextItem");
            actionCount++;

            // An entity-bound action with no parameters. The handler returns EntityInfo rows
            // rather than ActionContextItem rows.
            modelBuilder.EntityType<ActionContextItem>().Action("GetActionUsedBy").ReturnsCollectionFromEntitySet<EntityInfo>("EntityInfo");
            actionCount++;

            ActionConfiguration action3 = modelBuilder.EntityType<ActionContextItem>().Action("ChangeActionOwner");
            action3.Parameter<long > ("NewOwner");
            action3.ReturnsCollectionFromEntitySet<ActionContextItem>("ActionContextItem");
            actionCount++;

            ActionConfiguration action4 = modelBuilder.EntityType<ActionContextItem>().Action("ChangeAction");
            // In the ChangeAction handler, ScriptParameters and Values are read as required lists,
            // while Hides, TypeHints and InputRefs are read as optional lists.
            action4.CollectionParameter<long > ("ScriptParameters");
            action4.CollectionParameter<string > ("Values");
            action4.CollectionParameter<bool > ("Hides");
            action4.CollectionParameter<string > ("TypeHints");
            action4.CollectionParameter<string > ("InputRefs");
            action4.ReturnsCollectionFromEntitySet<ActionContextItem>("ActionContextItem");
            actionCount++;

            ActionConfiguration action5 = modelBuilder.EntityType<ActionContextItem>().Collection.Action("GetMyActions");
            action5.CollectionParameter<string > ("IDLIST_ActionIDs");
            action5.ReturnsCollectionFromEntitySet<ActionContextItem>("ActionContextItem");
            actionCount++;

            ActionConfiguration action6 = modelBuilder.EntityType<ActionContextItem>().Action("UpdateAssignments");
            action6.CollectionParameter<long > ("Assignments");
            action6.ReturnsCollectionFromEntitySet<ActionContextItem>("ActionContextItem");
            actionCount++;

            // Declared to return a collection, but the handler returns one ScriptRef wrapped as a
            // queryable.
            modelBuilder.EntityType<ActionContextItem>().Action("GetOpenActionScript").ReturnsCollectionFromEntitySet<ScriptRef>("ScriptRef");
            actionCount++;

            ActionConfiguration action8 = modelBuilder.EntityType<ActionContextItem>().Action("GetOpenActionParams");
            action8.CollectionParameter<long > ("ScriptParameters");
            action8.CollectionParameter<string > ("Values");
            action8.ReturnsCollectionFromEntitySet<ScriptParameter>("ScriptParameter");
            actionCount++;

            modelBuilder.EntityType<ActionContextItem>().Action("GetOpenActionValues").ReturnsCollectionFromEntitySet<ParamValueItem>("ParamValueItem");
            actionCount++;

            modelBuilder.EntityType<ActionContextItem>().Action("GetAllActionValues").ReturnsCollectionFromEntitySet<ParamValueItem>("ParamValueItem");
            actionCount++;

            // QueryRefID selects a ParamQueryRef entity. Filter, Inputs and Names are optional in
            // the handler.
            ActionConfiguration action11 = modelBuilder.EntityType<ActionContextItem>().Action("GetActionQueryValues");
            action11.Parameter<long > ("QueryRefID");
            action11.Parameter<string > ("Filter");
            action11.CollectionParameter<string > ("Inputs");
            action11.CollectionParameter<string > ("Names");
            action11.ReturnsCollectionFromEntitySet<QueryResult>("QueryResult");
            actionCount++;

            ActionConfiguration action12 = modelBuilder.EntityType<ActionContextItem>().Action("StartActionSimple");
            action12.Parameter<bool > ("Verbose");
            action12.CollectionParameter<long > ("ScriptParameters");
            action12.CollectionParameter<string > ("Values");
            action12.CollectionParameter<string > ("Options");
            action12.CollectionParameter<int > ("RunFlags");
            action12.ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            actionCount++;

            ActionConfiguration action13 = modelBuilder.EntityType<ActionContextItem>().Action("StartASRAction");
            action13.CollectionParameter<string > ("TargetNames");
            action13.CollectionParameter<string > ("ParamNames");
            action13.CollectionParameter<string > ("ParamValues");
            action13.CollectionParameter<string > ("Options");
            action13.CollectionParameter<int > ("RunFlags");
            action13.ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            actionCount++;

            // Collection-bound, so the target action is found by ActionName instead of by key.
            ActionConfiguration action14 = modelBuilder.EntityType<ActionContextItem>().Collection.Action("StartASRNamedAction");
            action14.Parameter<string > ("ActionName");
            action14.CollectionParameter<string > ("TargetNames");
            action14.CollectionParameter<string > ("ParamNames");
            action14.CollectionParameter<string > ("ParamValues");
            action14.CollectionParameter<string > ("Options");
            action14.CollectionParameter<int > ("RunFlags");
            action14.ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            actionCount++;

            ActionConfiguration action15 = modelBuilder.EntityType<ActionContextItem>().Collection.Action("GetParameterInfo");
            action15.Parameter<string > ("ActionName");
            action15.ReturnsCollectionFromEntitySet<ParameterInfo>("ParameterInfo");
            actionCount++;

            // CredID is used only when PreferMyUserCredential is true. TimeoutSecs overrides the
            // stored timeout only when it is greater than zero.
            ActionConfiguration action16 = modelBuilder.EntityType<ActionContextItem>().Action("StartAction");
            action16.Parameter<string > ("IDLIST_Targets");
            action16.Parameter<long > ("CredID");
            action16.Parameter<bool > ("PreferMyUserCredential");
            action16.Parameter<AuthMethod> ("PSAuth");
            action16.Parameter<bool > ("Verbose");
            action16.Parameter<bool > ("ReportWidthLarge");
            action16.Parameter<bool > ("ReportSizeLarge");
            action16.Parameter<int > ("TimeoutSecs");
            action16.CollectionParameter<long > ("ScriptParameters");
            action16.CollectionParameter<string > ("Values");
            action16.CollectionParameter<string > ("Options");
            action16.CollectionParameter<int > ("RunFlags");
            action16.ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            actionCount++;

            modelBuilder.EntityType<ActionContextItem>().Action("CancelAction").ReturnsCollectionFromEntitySet<JobControl>("JobControl");
            actionCount++;

            // Logs the total once per registration pass, which here is 17.
            Log.OData.InfoFormat("ActionContextItemController: {0} OData actions registered.", actionCount);
            return actionCount;
        }

        /// <summary>
        /// Each parameter is read with an indexer and a cast. A missing key fails in the dictionary
        /// lookup, and a null value fails when it is unboxed to long.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult CreateAction(ODataActionParameters parameters)
        {
            string Title = (string)parameters["Title"];
            long OwnerID = (long)parameters["OwnerID"];
            string Comment = (string)parameters["Comment"];
            long ScriptID = (long)parameters["ScriptID"];
            string IDLIST_Tags = (string)parameters["IDLIST_Tags"];
            RequestInfo req = GetRequestInfo();
            Log.OData.DebugFormat("[{0}] CreateAction request: Title='{1}'",
                IdentityName(), Title);
            ActionContextItem me;
            // The locker is keyed by TypeSchema and the method name, here "CreateAction". Creation
            // and change notification both run inside it, and the using block releases it before
            // SaveChanges runs.
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                me = ODataHelper.GetIActionMgr(_Context).CreateAction(req, Title, OwnerID, Comment, ScriptID, IDLIST_Tags);
                ODataHelper.GetIActionMgr(_Context).NotifyActionChanged(me);
            }
            _Context.SaveChanges(false);
            return Ok(ODataHelper.AsQueryable(me));
        }

        /// <summary>
        /// Checks the admin requirement before the entity is loaded. The usedBy list is built
        /// without a locker and nothing is saved afterwards.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetActionUsedBy([FromODataUri] long key, ODataActionParameters parameters)
        {
            RequestInfo req = GetRequestInfo();
            ODataHelper.RequireAdmin(req);
            // The "as" conversion yields null when the loaded item is not an ActionContext.
            ActionContext me = GetEntityOrThrow(key) as ActionContext;
            List<EntityInfo> usedBy = ODataHelper.GetIActionMgr(_Context).GetUsedBy(req, me).ToList();
            Log.OData.InfoFormat("[{0}] GetActionUsedBy {1} instances.", IdentityName(), usedBy.Count);
            return Ok(usedBy.AsQueryable());
        }

        /// <summary>
        /// Requires full admin rather than plain admin. The owner change goes through the system
        /// manager inside the locker.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult ChangeActionOwner([FromODataUri] long key, ODataActionParameters parameters)
        {
            RequestInfo req = GetRequestInfo();
            ODataHelper.RequireFullAdmin(req);
            ActionContext me = GetEntityOrThrow(key) as ActionContext;
            long NewOwner = (long)parameters["NewOwner"];
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                ODataHelper.GetISystem(_Context).ChangeOwner<ActionContext>(req, me, NewOwner);
            }
            return Ok(ODataHelper.AsQueryable(me));
        }

        /// <summary>
        /// The entity is loaded and all list parameters are parsed before the team check runs. As a
        /// result, malformed input is rejected before permission is evaluated.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult ChangeAction([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContext me = GetEntityOrThrow(key) as ActionContext;
            long[] ScriptParameters = GetListParamRequired<long>(parameters, "ScriptParameters");
            string[] Values = GetListParamRequired<string>(parameters, "Values");
            bool[] Hides = GetListParamOptional<bool>(parameters, "Hides");
            string[] TypeHints = GetListParamOptional<string>(parameters, "TypeHints");
            string[] InputRefs = GetListParamOptional<string>(parameters, "InputRefs");
            Log.OData.InfoFormat("[{0}]: ChangeAction request: Action='{1}', parameters: {2}",
                IdentityName(), me.DbgStringDisplay(), ScriptParameters.Length);
            RequestInfo req = GetRequestInfo();
            // A caller with a team role must belong to the team that owns this action. Callers
            // without a team role skip this check.
            if (req.Roles.IsTeamRole() && !req.Roles.IsInOwningTeamOf(me))
            {
                ODataHelper.ThrowTeamDeniedReference("Action", me.DisplayName);
            }
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                // Recomputes the derived properties while still under the locker, right after the
                // parameter change, so the returned entity reflects the new values.
                ODataHelper.GetIActionMgr(_Context).ChangeActionParams(req, me, ScriptParameters, Values, Hides, TypeHints, InputRefs);
                me.SetComputedProps();
            }
            _Context.SaveChanges(false);
            return Ok(ODataHelper.AsQueryable(me));
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetMyActions(ODataActionParameters parameters)
        {
            // Defaults to an empty string when IDLIST_ActionIDs is absent.
            string IDLIST_ActionIDs = GetParamOptional<string>(parameters, "IDLIST_ActionIDs", "");
            Log.OData.InfoFormat("[{0}]: GetMyActions request: IDList = {1}",
                IdentityName(), IDLIST_ActionIDs);
            // The returned RequestInfo is discarded here; only the call itself is made.
            GetRequestInfo();
            List<ActionContextItem> myActions;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                // Converts the ID list to entities with validOnly and normalize set. The
                // owner-based read filter then narrows the result to actions the caller may read.
                List<ActionContextItem> actions = IDList.ToEntities<ActionContextItem>(IDLIST_ActionIDs, _Context.GetCtx(), validOnly: true, normalize: true).ToList();
                myActions = FilterReadForOwner<ActionContextItem>(actions).ToList();
            }
            // Returns the list itself rather than an AsQueryable wrapper.
            return Ok(myActions);
        }

        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult UpdateAssignments([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Unlike most handlers in this controller, this one does its work without a locker.
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            if (req.Roles.IsTeamRole() && !req.Roles.IsInOwningTeamOf(me))
            {
                ODataHelper.ThrowTeamDeniedReference("Action", me.DisplayName);
            }
            // The "as" conversion yields null when the Assignments value is not an
            // IEnumerable<long>.
            IEnumerable<long> IDs = parameters["Assignments"] as IEnumerable<long>;
            Log.OData.InfoFormat("[{0}] Changing role assignments for {1} to {2}...", IdentityName(), me, IDList.ToSerializedIDs(IDs));
            // Create the corresponding entities and connect them to the context.
            IEnumerable<RoleAssignment> assignments = IDList.ToEntities<RoleAssignment>(IDs, _Context.GetCtx(), true, true);
            // A lazy query, so each Count() call enumerates it again. For example, if 2 of 5
            // assignments do not support allowed actions, the message is "2 accounts cannot assign
            // allowed actions." and no assignment is changed.
            IEnumerable<RoleAssignment> notSupporting = from a in assignments where !a.SupportingAllowedActions() select a;
            if (notSupporting.Count() > 0)
            {
                CtrlHelper.ThrowWebAPIError(string.Format("{0} accounts cannot assign allowed actions.", notSupporting.Count()));
            }
            // Computed properties are refreshed both on the object the role manager returns and on
            // the action itself before saving.
            ODataHelper.GetIRoleMgr(_Context).SYNC_SetAssignedAccountsToAction(me, assignments).SetComputedProps();
            me.SetComputedProps();
            _Context.SaveChanges(false);
            return Ok(ODataHelper.AsQueryable(me));
        }

        /// <summary>
        /// This handler carries no ActionOperator AllowRole attribute, unlike the GetOpen* handlers
        /// that follow.
        /// </summary>
        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetAllActionValues([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            Log.OData.InfoFormat("[{0}]: GetAllActionValues request: {1}='{2}'",
                IdentityName(), me, me.DisplayName);
            List<ParamValueItem> allParams;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                allParams = ODataHelper.GetIActionMgr(_Context).GetAllActionValues(req, me).ToList();
            }
            return Ok(allParams.AsQueryable());
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetOpenActionScript([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            Log.OData.InfoFormat("[{0}]: GetOpenActionScript request: {1}='{2}'",
                IdentityName(), me, me.DisplayName);
            ScriptRef actionScript;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                // The returned script's computed properties are set inside the locker before it is
                // wrapped as a one-element queryable.
                actionScript = ODataHelper.GetIActionMgr(_Context).GetOpenActionScript(req, me);
                actionScript.SetComputedProps();
            }
            return Ok(ODataHelper.AsQueryable(actionScript));
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetOpenActionParams([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            Log.OData.InfoFormat("[{0}]: GetOpenActionParams request: {1}='{2}'",
                IdentityName(), me, me.DisplayName);
            List<ScriptParameter> allParams;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                allParams = ODataHelper.GetIActionMgr(_Context).GetOpenActionParams(req, me).ToList();
            }
            return Ok(allParams.AsQueryable());
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetOpenActionValues([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            Log.OData.InfoFormat("[{0}]: GetOpenActionValues request: {1}='{2}'",
                IdentityName(), me, me.DisplayName);
            List<ParamValueItem> openParams;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                openParams = ODataHelper.GetIActionMgr(_Context).GetOpenActionValues(req, me).ToList();
            }
            return Ok(openParams.AsQueryable());
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult GetActionQueryValues([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            // QueryRefID is required. Filter defaults to an empty string, and Inputs and Names are
            // optional lists.
            long QueryRefID = (long)GetParamRequired(parameters, "QueryRefID");
            string QueryFilter = GetParamOptional(parameters, "Filter", "");
            string[] Inputs = GetListParamOptional<string>(parameters, "Inputs");
            string[] Names = GetListParamOptional<string>(parameters, "Names");
            ParamQueryRef queryRef = _Context.GetCtx().GetEntity<ParamQueryRef>(QueryRefID);
            // Answers 404 when no ParamQueryRef exists with QueryRefID. The next check does the
            // same for the query reference's selection.
            if (queryRef == null) CtrlHelper.ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.NotFound, "No such entity: " + BaseEntity.DbgString<ParamQueryRef>(QueryRefID)), "");
            ISelection selection = (ISelection)queryRef.MySelection;
            if (selection == null) CtrlHelper.ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.NotFound, "No such entity: " + BaseEntity.DbgString<ISelection>(queryRef.MySelection_ID)), "");
            Log.OData.InfoFormat("[{0}]: GetActionQueryValues request: {1} query '{2}' for parameter '{3}'",
                IdentityName(), me, queryRef.RT_QueryName, queryRef.DisplayName);
            // Sets the request context to the query reference's display name before the manager
            // calls run.
            req.ReqContext = queryRef.DisplayName;
            QueryResult results;
            try
            {
                Com.JalteRix.Util.Util.ParamStringValues inputs;
                // Only the input-building step runs under the locker. The UNSYNC query call after
                // it runs outside the locker.
                using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
                {
                    inputs = ODataHelper.GetIActionMgr(_Context).GetActionQueryInput(req, me, queryRef, Inputs, Names);
                }
                results = ODataHelper.GetIActionMgr(_Context).UNSYNC_GetActionQueryValues(req, me, selection, QueryFilter, inputs);
            }
            catch (Exception e)
            {
                // Any exception from either step becomes a QueryResult carrying the inner
                // exception text. The client therefore still receives an Ok response with the
                // error in its body. The not-found checks above run before the try, so their
                // errors still propagate.
                results = QueryResult.CreateWithError(e.GetInnerExceptionsString());
            }
            return Ok(ODataHelper.AsQueryable(results));
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult StartActionSimple([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            // Verbose is read with a direct cast, so it must be present. The lists are optional.
            bool Verbose = (bool)parameters["Verbose"];
            long[] ScriptParameters = GetListParamOptional<long>(parameters, "ScriptParameters");
            string[] Values = GetListParamOptional<string>(parameters, "Values");
            string[] Options = GetListParamOptional<string>(parameters, "Options");
            int[] RunFlags = GetListParamOptional<int>(parameters, "RunFlags");
            Log.OData.InfoFormat("[{0}]: StartActionSimple request: Action='{1}', parameters: {2}",
                IdentityName(), me.DisplayName, ScriptParameters.Length);
            IEnumerable<JobControl> jobs;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                // In this call Values comes before ScriptParameters, which differs from the order
                // in which they are read above.
                jobs = ODataHelper.GetIActionMgr(_Context).StartActionSimple(req, me, Verbose, Values, ScriptParameters, Options, RunFlags);
            }
            _Context.SaveChanges(false);
            return Ok(jobs.AsQueryable());
        }

        /// <summary>
        /// Reads the five optional lists and leaves waiting, saving and the start itself to
        /// _StartASRAction.
        /// </summary>
        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        public IHttpActionResult StartASRAction([FromODataUri] long key, ODataActionParameters parameters)
        {
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            string[] targetNames = GetListParamOptional<string>(parameters, "TargetNames");
            string[] paramNames = GetListParamOptional<string>(parameters, "ParamNames");
            string[] paramValues = GetListParamOptional<string>(parameters, "ParamValues");
            string[] options = GetListParamOptional<string>(parameters, "Options");
            int[] runflags = GetListParamOptional<int>(parameters, "RunFlags");
            return Ok(_StartASRAction(req, me, targetNames, paramNames, paramValues, options, runflags));
        }

        /// <summary>
        /// Collection-bound and marked AllowBasicAuth. It resolves the action by name and then
        /// follows the same start path as StartASRAction.
        /// </summary>
        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [AllowBasicAuth]
        public IHttpActionResult StartASRNamedAction(ODataActionParameters parameters)
        {
            string actionName = GetParamRequired<string>(parameters, "ActionName", "");
            string[] targetNames = GetListParamOptional<string>(parameters, "TargetNames");
            string[] paramNames = GetListParamOptional<string>(parameters, "ParamNames");
            string[] paramValues = GetListParamOptional<string>(parameters, "ParamValues");
            string[] options = GetListParamOptional<string>(parameters, "Options");
            int[] runflags = GetListParamOptional<int>(parameters, "RunFlags");
            // Answers not found when no action has this name.
            ActionContextItem me = ODataHelper.GetIActionMgr(_Context).NameToAction(actionName);
            if (me == null)
            {
                CtrlHelper.ThrowNotFoundError(string.Format("No action with name: {0}", actionName));
            }
            // Reloads the found action through GetEntityOrThrow by its ID, so the start uses the
            // controller's own entity lookup rather than the object the name lookup returned.
            me = GetEntityOrThrow(me.ID);
            RequestInfo req = GetRequestInfo();
            return Ok(_StartASRAction(req, me, targetNames, paramNames, paramValues, options, runflags));
        }

        [HttpPost]
        [AllowRole(Roles = "ActionOperator")]
        [AllowBasicAuth]
        public IHttpActionResult GetParameterInfo(ODataActionParameters parameters)
        {
            // Resolves the action by name like StartASRNamedAction and returns its parameter info
            // as a list.
            string actionName = GetParamRequired<string>(parameters, "ActionName", "");
            ActionContextItem me = ODataHelper.GetIActionMgr(_Context).NameToAction(actionName);
            if (me == null)
            {
                CtrlHelper.ThrowNotFoundError(string.Format("No action with name: '{0}'", actionName));
            }
            RequestInfo req = GetRequestInfo();
            me = GetEntityOrThrow(me.ID);
            List<ParameterInfo> paramInfo;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                paramInfo = ODataHelper.GetIActionMgr(_Context).GetParameterInfo(req, me).ToList();
            }
            return Ok(paramInfo);
        }

        /// <summary>
        /// Starts the action, saves, and then optionally waits for the first job to finish. The
        /// wait time comes from the run flags. The log reports the length of od_vals before any
        /// normalization.
        /// </summary>
        private IQueryable<JobControl> _StartASRAction(RequestInfo req, ActionContextItem me, string[] od_targets,
            string[] od_names, string[] od_vals, string[] od_options, int[] runflags)
        {
            Log.OData.InfoFormat("[{0}]: StartASRAction request: Action='{1}', parameters: {2}",
                IdentityName(), me.DisplayName, od_vals.Length);
            // A names list holding exactly one null is treated as no parameters. For example,
            // ParamNames [null] with ParamValues ["x"] becomes two empty arrays. A list of two
            // nulls is left unchanged.
            if (od_names.Length == 1 && od_names[0] == null)
            {
                Log.OData.Info("NULL parametername detected - normalizing parameters to empty.");
                od_names = new string[] { };
                od_vals = new string[] { };
            }
            List<JobControl> jobs;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                // In this call the values come before the names.
                jobs = ODataHelper.GetIActionMgr(_Context).StartASRAction(req, me, od_targets, od_vals, od_names, od_options, runflags).ToList();
            }
            _Context.SaveChanges(false);
            // When the wait time is zero or there is no job, the started jobs are returned at
            // once. Otherwise only the first job is watched.
            int waittime = RunFlagsHelper.getWaitTime(runflags);
            JobControl jobctl = jobs.FirstOrDefault();
            if (waittime > 0 && jobctl != null)
            {
                // Poll until job is not running anymore
                while (waittime > 0)
                {
                    // Checks once per second and blocks the request thread while sleeping. With a
                    // wait time of 3, the job is checked at about 0, 1 and 2 seconds, and the loop
                    // ends after the third sleep without a final check. If the job is still
                    // running, the jobs are returned as they were started.
                    if (!jobctl.Running)
                    {
                        using (LockerFactory.GetLocker(JobControl.Schema, MethodInfo.GetCurrentMethod().Name))
                        {
                            // Once the job has stopped, its details are reloaded under the
                            // JobControl schema locker and replace the first entry of the result.
                            jobs[0] = ODataHelper.GetJobControlDetailsZombie(_Context, jobctl);
                        }
                        break;
                    }
                    else
                    {
                        Log.ASR.WarnFormat("Action {0} execution: Waiting for another {1} seconds... ({2})", me.ToStringD(), waittime, req.Source);
                        waittime--;
                        System.Threading.Thread.Sleep(1000);
                    }
                }
            }
            return jobs.AsQueryable();
        }

        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult StartAction([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Every scalar parameter here is read with a direct cast, so all of them must be
            // present and non-null. Only the four lists are optional.
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            string IDLIST_Targets = (string)parameters["IDLIST_Targets"];
            long CredID = (long)parameters["CredID"];
            AuthMethod PSAuth = (AuthMethod)parameters["PSAuth"];
            bool Verbose = (bool)parameters["Verbose"];
            long[] ScriptParameters = GetListParamOptional<long>(parameters, "ScriptParameters");
            string[] Values = GetListParamOptional<string>(parameters, "Values");
            string[] Options = GetListParamOptional<string>(parameters, "Options");
            int[] RunFlags = GetListParamOptional<int>(parameters, "RunFlags");
            int TimeoutSecs = (int)parameters["TimeoutSecs"];
            Log.OData.InfoFormat("[{0}]: StartAction request: Action='{1}', targets: {2}, parameters: {3}",
                IdentityName(), me.DisplayName, IDLIST_Targets, ScriptParameters.Length);
            // Copies the stored action into a new ActionContext, so the run-time overrides below
            // go into this copy rather than being set on the loaded entity.
            ActionContext cfg = new ActionContext();
            BaseEntity.CopyData(cfg, me, true);

            cfg.PSAuth = PSAuth;
            cfg.Verbose = Verbose;
            cfg.PreferMyUserCredential = (bool)parameters["PreferMyUserCredential"];
            // With PreferMyUserCredential set, CredID becomes the credential. Otherwise a debug
            // assertion expects CredID to be 0, and the credential is set to NullID.
            if (cfg.PreferMyUserCredential)
            {
                cfg.MyUserCredential_ID = CredID;
            }
            else
            {
                Log.OData.DbgAssertFormat(CredID == 0, "[{0}]: Ignoring RunAs credential ID {1} due to PreferMyUserCredential", me.ToStringD(), CredID);
                cfg.MyUserCredential_ID = WellKnownIDs.NullID;
            }
            // Marks the copy as not scheduled and clears its schedule fields, because this is an
            // immediate run.
            cfg.IsScheduled = false;
            cfg.ReportSizeLarge = (bool)parameters["ReportSizeLarge"];
            cfg.ReportWidthLarge = (bool)parameters["ReportWidthLarge"];
            cfg.Schedule = "";
            cfg.ScheduleEnd = new DateTime();
            // A TimeoutSecs of 0 or less keeps the copied value. For example, 120 replaces it,
            // while 0 keeps the stored timeout.
            if (TimeoutSecs > 0)
                cfg.TimeoutSecs = TimeoutSecs;
            // The start parameters are built from the copied configuration together with the
            // request's Verbose, Values and ScriptParameters. Targets, Options and RunFlags are
            // passed separately in the start call below.
            ActionParams startParameters = new ActionParams(req, cfg, Verbose, null, Values, ScriptParameters, null);
            IEnumerable<JobControl> jobs;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                jobs = ODataHelper.GetIActionMgr(_Context).StartAction(me, startParameters, IDLIST_Targets, Options, RunFlags);
            }
            _Context.SaveChanges(false);
            return Ok(jobs.AsQueryable());
        }

        [HttpPost]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Generated code.")]
        public IHttpActionResult CancelAction([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Cancels under the locker and returns the affected jobs. No SaveChanges call follows
            // in this handler.
            ActionContextItem me = GetEntityOrThrow(key);
            RequestInfo req = GetRequestInfo();
            IEnumerable<JobControl> jobs;
            using (LockerFactory.GetLocker(TypeSchema, MethodInfo.GetCurrentMethod().Name))
            {
                jobs = ODataHelper.GetIActionMgr(_Context).CancelAction(req, me);
            }
            return Ok(jobs.AsQueryable());
        }

        /// <summary>
        /// This schema is the lock key that every handler passes to LockerFactory.
        /// </summary>
        public override EntitySchema TypeSchema { get { return ActionContextItem.Schema; } }

        /// <summary>
        /// Sets up controller-specific state right after the base constructor has run.
        /// </summary>
        public ActionContextItemController(IEntitiesHandler handler) : base(handler)
        {
            Initialize_ActionContextItemController();
        }

        #endregion generated

        #region manual
        /// <summary>
        /// Sets the inherited IsPolicyOwnerOnly flag on every instance at construction time.
        /// </summary>
        private void Initialize_ActionContextItemController()
        {
            this.IsPolicyOwnerOnly = true;
        }

        /// <summary>
        /// Each getter below loads the action by key, follows one navigation property, throws if
        /// the result cannot be read, sets computed properties and returns the result. EnableQuery
        /// applies the OData query options to that result.
        /// </summary>
        [EnableQuery]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Cannot dispose object: lazy resolution")]
        public IQueryable<JobControl> GetMyJobControls([FromODataUri] long key)
        {
            // The read check covers the whole job collection before its computed properties are
            // set and it is wrapped as a queryable.
            IEnumerable<JobControl> jobs = GetEntityOrThrow(key).GetMyJobControls();
            CheckReadOrThrow(jobs);
            jobs.SetComputedProps();
            return jobs.AsQueryable();
        }

        [EnableQuery]
        public ScriptProxy GetMyScriptProxy([FromODataUri] long key)
        {
            // Returns the action's script proxy only after it passes the read check.
            ScriptProxy prx = GetEntityOrThrow(key).GetMyScriptProxy();
            CheckReadOrThrow(prx);
            prx.SetComputedProps();
            return prx;
        }

        [EnableQuery]
        public ScriptItem GetRT_MyScript([FromODataUri] long key)
        {
            // Returns the action's script item only after it passes the read check.
            ScriptItem script = GetEntityOrThrow(key).GetRT_MyScript();
            CheckReadOrThrow(script);
            script.SetComputedProps();
            return script;
        }

        [EnableQuery]
        public ScriptSequence GetMyScriptSequence([FromODataUri] long key)
        {
            // Returns the action's script sequence only after it passes the read check.
            ScriptSequence prx = GetEntityOrThrow(key).GetMyScriptSequence();
            CheckReadOrThrow(prx);
            prx.SetComputedProps();
            return prx;
        }

        [EnableQuery]
        public ScriptProxy GetMyProfileScriptProxy([FromODataUri] long key)
        {
            // Returns the profile script proxy only after it passes the read check.
            ScriptProxy prx = GetEntityOrThrow(key).GetMyProfileScriptProxy();
            CheckReadOrThrow(prx);
            prx.SetComputedProps();
            return prx;
        }

        [EnableQuery]
        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope", Justification = "Cannot dispose object: lazy resolution")]
        public IQueryable<ScriptProxy> GetMyMMProfileScriptProxies([FromODataUri] long key)
        {
            // The read check covers the whole proxy collection before it is wrapped as a
            // queryable.
            IEnumerable<ScriptProxy> prx = GetEntityOrThrow(key).GetMyMMProfileScriptProxies();
            CheckReadOrThrow(prx);
            prx.SetComputedProps();
            return prx.AsQueryable();
        }

        #endregion manual
    }
}
