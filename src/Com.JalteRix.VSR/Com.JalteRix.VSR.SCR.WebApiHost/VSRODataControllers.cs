/*
 * Serves the OData endpoints for scripted queries and sets up the surrounding OData host.
 * QueryScriptedController handles create, update and delete of QueryScripted entities by handing
 * validation, vetoes and change notices to ISelectionController and the selection manager. It also
 * exposes read endpoints that load one entity by key and return related objects after a read
 * check. Supporter adds every entity schema to the OData EDM model at startup. UserLicenseFilter
 * runs before each action and turns away work requests from users whose license check fails for
 * their current role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;


namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    #region QueryScripted

    /// <summary>
    /// The AllowRole attribute names SelectionEditor as the role for this controller, on top of the
    /// owner-only policy set in Initialize_QueryScriptedController.
    /// </summary>
    [AllowRole(Roles = "SelectionEditor")]
    public class QueryScriptedController : AuthorizedController<QueryScripted>
    {
        #region Data Access to QueryScripted

        /// <summary>
        /// The delete hook's answer comes entirely from ISelectionController.IsDeletePossible; this
        /// controller adds no rules of its own.
        /// </summary>
        protected override bool BeforeDeleteEntity(QueryScripted entity)
        {
            return ISelectionController.IsDeletePossible(entity);
        }

        /// <summary>
        /// Update hook: the change is first checked by ISelectionController.ValidateChange against
        /// the context. Only then does the selection manager's BeforeChange see the request info,
        /// the incoming entity and the stored original. BeforeChange's boolean becomes the hook's
        /// result.
        /// </summary>
        protected override bool BeforeEntityUpdate(QueryScripted Update, QueryScripted OriginalEntity, Delta<QueryScripted> Patch = null)
        {
            // The request info is captured here because BeforeChange needs it alongside both
            // entity versions.
            RequestInfo Request = GetRequestInfo();
            ISelectionController.ValidateChange(_Context, Update);
            return ODataHelper.GetISelectionMgr(_Context).BeforeChange(Request, Update, OriginalEntity);
        }

        /// <summary>
        /// Post-update hook: the base handling runs first, so the notice below is sent only after
        /// the base has done its work on the saved entity.
        /// </summary>
        protected override void EntityUpdated(QueryScripted Update, QueryScripted updatedEntity, Delta<QueryScripted> Patch = null)
        {
            base.EntityUpdated(Update, updatedEntity, Patch);
            // DetectForce reads the force flag from the patch. Patch defaults to null, so
            // DetectForce also receives null when no Delta was supplied.
            bool force = ISelectionController.DetectForce(Patch);
            // Notifies about the saved entity (updatedEntity), not the incoming Update object,
            // passing along the force flag.
            ISelectionController.NotifyChange(_Context, updatedEntity, force);
        }


        /// <summary>
        /// Binds this controller to the QueryScripted schema; the generic base uses it to describe
        /// the entity type it serves.
        /// </summary>
        public override EntitySchema TypeSchema => QueryScripted.Schema;

        public QueryScriptedController(IEntitiesHandler handler) : base(handler)
        {
            Initialize_QueryScriptedController();
        }

        /// <summary>
        /// Sets the base controller's policy flags: entities here can be written (not read-only)
        /// and are restricted to their owner.
        /// </summary>
        void Initialize_QueryScriptedController()
        {
            // False lets the update and delete hooks above be reached at all.
            IsPolicyReadOnly = false;
            IsPolicyOwnerOnly = true;
        }
        #endregion


        #region special request implementation (no action or key property)
        /// <summary>
        /// Each read endpoint below follows the same order: load the QueryScripted entity for key,
        /// get the related object from it, run the read permission check on that result, fill its
        /// computed properties, then return it. The check runs before the computed properties are
        /// set, so a denied result is never filled.
        /// </summary>
        [EnableQuery]
        public ScriptProxy GetMyScriptProxy([FromODataUri] long key)
        {
            // The read check applies to the returned ScriptProxy, not only to the parent entity.
            ScriptProxy answer = GetEntityOrThrow(key).GetMyScriptProxy();
            CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer;
        }

        /// <summary>
        /// Collection endpoints wrap their IEnumerable with AsQueryable, so EnableQuery can apply
        /// OData query options such as $filter or $top to the list in memory.
        /// </summary>
        [EnableQuery]
        public IQueryable<UserCredentials> GetMyMMCredsInputs([FromODataUri] long key)
        {
            IEnumerable<UserCredentials> answer = GetEntityOrThrow(key).GetMyMMCredsInputs();
            // CheckReadOrThrow and SetComputedProps both take the whole collection here rather
            // than one item.
            CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer.AsQueryable();
        }

        [EnableQuery]
        public IQueryable<ScriptProxy> GetMyMMProfileScriptProxies([FromODataUri] long key)
        {
            IEnumerable<ScriptProxy> answer = GetEntityOrThrow(key).GetMyMMProfileScriptProxies();
            CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer.AsQueryable();
        }

        /// <summary>
        /// Single-object form of the pattern: one UserCredentials is checked, filled and returned
        /// as is.
        /// </summary>
        [EnableQuery]
        public UserCredentials GetMyUserCredential([FromODataUri] long key)
        {
            UserCredentials answer = GetEntityOrThrow(key).GetMyUserCredential();
            CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer;
        }

        /// <summary>
        /// Same single-object pattern, returning the entity's TargetItem.
        /// </summary>
        [EnableQuery]
        public TargetItem GetMyTargetItem([FromODataUri] long key)
        {
            TargetItem answer = GetEntityOrThrow(key).GetMyTargetItem();
            CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer;
        }

        /// <summary>
        /// Same collection pattern, for the entity's JobControl list.
        /// </summary>
        [EnableQuery]
        public IQueryable<JobControl> GetMyJobControls([FromODataUri] long key)
        {
            IEnumerable<JobControl> answer = GetEntityOrThrow(key).GetMyJobControls();
            CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer.AsQueryable();
        }

        /// <summary>
        /// Same collection pattern as the GetMy endpoints, here for the ParamQueryRef list of the
        /// entity.
        /// </summary>
        [EnableQuery]
        public IQueryable<ParamQueryRef> GetParamQueryRefs([FromODataUri] long key)
        {
            IEnumerable<ParamQueryRef> answer = GetEntityOrThrow(key).GetParamQueryRefs();
            this.CheckReadOrThrow(answer);
            BaseEntity.SetComputedProps(answer);
            return answer.AsQueryable();
        }
        #endregion
    }

    #endregion


    #region ODataModel supporter and registration code

    /// <summary>
    /// Holds the startup step that builds the OData model from the entity schemas.
    /// </summary>
    public class Supporter
    {
        /// <summary>
        /// Makes 67 RegisterToEdmModel calls, one for each entity type with its own Schema, and
        /// adds up what they return. For example, if every call returned 1, the result would be 67.
        /// The caller gets only the total, not a result per type.
        /// </summary>
        public static int RegisterModel(ODataConventionModelBuilder modelBuilder)
        {
            // Only Controller EntitySchema needs to be registered manually:
            // Meaning that their Controller (EntitySchema.EntityType.Name + "Controller") needs to exist !!!

            int answer = 0;
            // The order of these calls is the order in which types reach the model builder.
            answer += WebApiHelper.RegisterToEdmModel<ActionContext>(modelBuilder, ActionContext.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ActionContextAuto>(modelBuilder, ActionContextAuto.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ActionContextItem>(modelBuilder, ActionContextItem.Schema);
            answer += WebApiHelper.RegisterToEdmModel<AppStats>(modelBuilder, AppStats.Schema);
            answer += WebApiHelper.RegisterToEdmModel<DecodedSchedule>(modelBuilder, DecodedSchedule.Schema);
            answer += WebApiHelper.RegisterToEdmModel<EmailInConnect>(modelBuilder, EmailInConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<EmailInInstance>(modelBuilder, EmailInInstance.Schema);
            answer += WebApiHelper.RegisterToEdmModel<EmailOutConnect>(modelBuilder, EmailOutConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<EntityInfo>(modelBuilder, EntityInfo.Schema);
            answer += WebApiHelper.RegisterToEdmModel<GlobalSettings>(modelBuilder, GlobalSettings.Schema);
            answer += WebApiHelper.RegisterToEdmModel<IConnect>(modelBuilder, IConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<IConnectCred>(modelBuilder, IConnectCred.Schema);
            answer += WebApiHelper.RegisterToEdmModel<IConnectInstance>(modelBuilder, IConnectInstance.Schema);
            answer += WebApiHelper.RegisterToEdmModel<IConnectSettings>(modelBuilder, IConnectSettings.Schema);
            answer += WebApiHelper.RegisterToEdmModel<IHostConnect>(modelBuilder, IHostConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ISelection>(modelBuilder, ISelection.Schema);
            answer += WebApiHelper.RegisterToEdmModel<JobControl>(modelBuilder, JobControl.Schema);
            answer += WebApiHelper.RegisterToEdmModel<LicDemo>(modelBuilder, LicDemo.Schema);
            answer += WebApiHelper.RegisterToEdmModel<LicFull>(modelBuilder, LicFull.Schema);
            answer += WebApiHelper.RegisterToEdmModel<LicInfo>(modelBuilder, LicInfo.Schema);
            answer += WebApiHelper.RegisterToEdmModel<LocalSettings>(modelBuilder, LocalSettings.Schema);
            answer += WebApiHelper.RegisterToEdmModel<MNActionTarget>(modelBuilder, MNActionTarget.Schema);
            answer += WebApiHelper.RegisterToEdmModel<MNContainerTarget>(modelBuilder, MNContainerTarget.Schema);
            answer += WebApiHelper.RegisterToEdmModel<MNRoleActionRestriction>(modelBuilder, MNRoleActionRestriction.Schema);
            answer += WebApiHelper.RegisterToEdmModel<MNScriptSequence>(modelBuilder, MNScriptSequence.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamCredentialRef>(modelBuilder, ParamCredentialRef.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParameterInfo>(modelBuilder, ParameterInfo.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamProxy>(modelBuilder, ParamProxy.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamQueryRef>(modelBuilder, ParamQueryRef.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamValue>(modelBuilder, ParamValue.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamValueItem>(modelBuilder, ParamValueItem.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamValueItemImpl>(modelBuilder, ParamValueItemImpl.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ParamVariableRef>(modelBuilder, ParamVariableRef.Schema);
            answer += WebApiHelper.RegisterToEdmModel<Proxy>(modelBuilder, Proxy.Schema);
            answer += WebApiHelper.RegisterToEdmModel<PSScript>(modelBuilder, PSScript.Schema);
            answer += WebApiHelper.RegisterToEdmModel<PwdConnect>(modelBuilder, PwdConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<QueryDir>(modelBuilder, QueryDir.Schema);
            answer += WebApiHelper.RegisterToEdmModel<QueryResult>(modelBuilder, QueryResult.Schema);
            // QueryScripted is registered here, and its controller is defined above in this file.
            answer += WebApiHelper.RegisterToEdmModel<QueryScripted>(modelBuilder, QueryScripted.Schema);
            answer += WebApiHelper.RegisterToEdmModel<RawData>(modelBuilder, RawData.Schema);
            answer += WebApiHelper.RegisterToEdmModel<Role>(modelBuilder, Role.Schema);
            answer += WebApiHelper.RegisterToEdmModel<RoleAssignment>(modelBuilder, RoleAssignment.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptFunction>(modelBuilder, ScriptFunction.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptItem>(modelBuilder, ScriptItem.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptParameter>(modelBuilder, ScriptParameter.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptProxy>(modelBuilder, ScriptProxy.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptRef>(modelBuilder, ScriptRef.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptSequence>(modelBuilder, ScriptSequence.Schema);
            answer += WebApiHelper.RegisterToEdmModel<ScriptSpec>(modelBuilder, ScriptSpec.Schema);
            answer += WebApiHelper.RegisterToEdmModel<SelectionChoice>(modelBuilder, SelectionChoice.Schema);
            answer += WebApiHelper.RegisterToEdmModel<SelectionList>(modelBuilder, SelectionList.Schema);
            answer += WebApiHelper.RegisterToEdmModel<SelectionQuery>(modelBuilder, SelectionQuery.Schema);
            answer += WebApiHelper.RegisterToEdmModel<SQLConnect>(modelBuilder, SQLConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<SRXParam>(modelBuilder, SRXParam.Schema);
            answer += WebApiHelper.RegisterToEdmModel<SRXRequest>(modelBuilder, SRXRequest.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TagItem>(modelBuilder, TagItem.Schema);
            answer += WebApiHelper.RegisterToEdmModel<Target>(modelBuilder, Target.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TargetConnection>(modelBuilder, TargetConnection.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TargetContainer>(modelBuilder, TargetContainer.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TargetItem>(modelBuilder, TargetItem.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TargetO365>(modelBuilder, TargetO365.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TargetServices>(modelBuilder, TargetServices.Schema);
            answer += WebApiHelper.RegisterToEdmModel<TargetVariable>(modelBuilder, TargetVariable.Schema);
            answer += WebApiHelper.RegisterToEdmModel<UserCredentials>(modelBuilder, UserCredentials.Schema);
            answer += WebApiHelper.RegisterToEdmModel<UserSettings>(modelBuilder, UserSettings.Schema);
            answer += WebApiHelper.RegisterToEdmModel<VCConnect>(modelBuilder, VCConnect.Schema);
            answer += WebApiHelper.RegisterToEdmModel<WebSvcConnect>(modelBuilder, WebSvcConnect.Schema);
            return answer;
        }
    }
    #endregion


    #region Custom User License Filter

    /// <summary>
    /// A Web API action filter that checks the license before a controller action runs. It is built
    /// with the entity handler so it can reach the license manager.
    /// </summary>
    public class UserLicenseFilter : ActionFilterAttribute
    {
        /// <summary>
        /// Holds the license manager taken from the handler through ODataHelper.GetILicMgr, not the
        /// handler itself.
        /// </summary>
        private readonly ILicMgr _Context;
        private readonly STSOptions _Options;

        public UserLicenseFilter(IEntitiesHandler ctx, STSOptions options)
        {
            _Context = ODataHelper.GetILicMgr(ctx);
            _Options = options;
        }

        /// <summary>
        /// Flow: exempt requests return at once. Otherwise the current roles must be present and
        /// valid, or a forbidden error is raised. The license is then checked by role, and on
        /// failure a response is set instead of running the action.
        /// </summary>
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // All name comparisons below ignore case, so "metadata" and "Metadata" are both
            // exempt.
            string controller = OwinHelper.GetRequestControllerName(actionContext);

            if (controller.Equals("Metadata", StringComparison.OrdinalIgnoreCase))
                return; // not a user intent to work:     ~/odata/Metadata
            if (controller.Equals("LicInfo", StringComparison.OrdinalIgnoreCase))
                return; // not a user intent to work:     ~/odata/LicInfo
            // GlobalSettings is exempt only for its SettingsControl action; any other
            // GlobalSettings request still goes through the license check.
            if (controller.Equals("GlobalSettings", StringComparison.OrdinalIgnoreCase) 
                && OwinHelper.GetRequestODataAction(actionContext).Equals("SettingsControl", StringComparison.OrdinalIgnoreCase)) 
                return; // not a user intent to work:     ~/odata/GlobalSettings/Edm.SettingsControl

            // Some intent to work detected - we need the logged in user and its current role!
            string RequestOwner = OwinHelper.GetRequestOwnerName(actionContext);
            // The roles come from the request; when they are null or fail IsValid,
            // ThrowForbiddenError is called with the controller name in the message.
            CurrentRoles roles = OwinHelper.GetCurrentRoles(actionContext.Request);
            if (roles == null || !roles.IsValid())
                CtrlHelper.ThrowForbiddenError(string.Format("CurrentRoles/RoleAssignment object missing in {0} controller!", controller), AppStrings.PermissionDenied);

            // the EndUserRole is the middle of overall roles, i.e. the minimum someone can work
            string msg = string.Empty;
            bool licensed = false;
            // End-user roles are checked with CheckEndUserLicense, all other roles with
            // CheckUserLicense; either way the check reports its reason through msg.
            if (roles.IsEndUserRole())
                licensed = _Context.CheckEndUserLicense(RequestOwner, out msg);
            else
                licensed = _Context.CheckUserLicense(RequestOwner, out msg);
            // In Web API, setting Response in OnActionExecuting stops the action from running and
            // returns a 403 with msg. When licensed, Response is left unset and the action
            // proceeds.
            if (!licensed)
                actionContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.Forbidden, actionContext.Request, msg);
        }
    }
    #endregion
}
