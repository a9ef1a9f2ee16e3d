/*
 * Gathers static helpers shared by the controllers. These cover startup registration of OData
 * actions, casts of the injected entities handler to service interfaces, role guards and small
 * conversions. RegisterODataActions stores the schema registry in a static property, then calls
 * each listed controller's RegisterActions in turn and sums their counts for the log. The Get...
 * casts use as and pass only the success flag to Log.OData.DbgAssertFormat, so they return null
 * when the handler lacks the interface. Each role guard returns normally when its check passes and
 * otherwise raises a forbidden error through CtrlHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.EntityFramework;

using System.Web.Http.Filters;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    internal static class ODataHelper
    {
        /// <summary>
        /// Null until RegisterODataActions runs, replaced on each later call; the private setter
        /// keeps other classes from assigning it.
        /// </summary>
        public static ISchemaRegistry ModelSchemaRegistry { get; private set; }

        /// <summary>
        /// Register the OData actions on all entities.
        /// </summary>
        public static int RegisterODataActions(Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder modelBuilder,
            ISchemaRegistry modelSchemaRegistry)
        {
            // Stored before any controller registers its actions.
            ModelSchemaRegistry = modelSchemaRegistry;

            CtrlHelper.OptimizeODataLogging();
            // Each RegisterActions returns how many actions it added; GlobalSettingsController and
            // JobControlController each add 1.
            int total= 0;
            total += JobControlController.RegisterActions(modelBuilder);
            total += ActionContextItemController.RegisterActions(modelBuilder);
            total += TagItemController.RegisterActions(modelBuilder);
            total += TargetItemController.RegisterActions(modelBuilder);
            total += UserCredentialsController.RegisterActions(modelBuilder);
            total += ScriptRefController.RegisterActions(modelBuilder);
            total += PSScriptController.RegisterActions(modelBuilder);
            total += LicInfoController.RegisterActions(modelBuilder);
            total += RoleAssignmentController.RegisterActions(modelBuilder);
            total += IConnectSettingsController.RegisterActions(modelBuilder);
            total += IConnectInstanceController.RegisterActions(modelBuilder);
            total += ISelectionController.RegisterActions(modelBuilder);
            total += GlobalSettingsController.RegisterActions(modelBuilder);

            Log.OData.InfoFormat("A total of {0} OData actions registered.", total);
            return total;
        }

        public static ISystem GetISystem(IEntitiesHandler handler)
        {
            // as yields null instead of throwing when the handler is not an ISystem, and that null
            // is returned. The handler itself must not be null, because GetType is evaluated for
            // the assertion message before the call.
            var result = handler as ISystem;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a ISystem.",
                handler.GetType().FullName);
            return result;
        }

        public static ISelectionMgr GetISelectionMgr(IEntitiesHandler handler)
        {
            // Same cast-and-assert pattern as GetISystem; the methods below repeat it for the
            // other service interfaces.
            var result = handler as ISelectionMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a ISelectionMgr.",
                handler.GetType().FullName);
            return result;
        }

        public static ILicMgr GetILicMgr(IEntitiesHandler handler)
        {
            var result = handler as ILicMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a ILicMgr.",
                handler.GetType().FullName);
            return result;
        }
        public static IActionMgr GetIActionMgr(IEntitiesHandler handler)
        {
            var result = handler as IActionMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a IActionMgr.",
                handler.GetType().FullName);
            return result;
        }
        public static IRoleMgr GetIRoleMgr(IEntitiesHandler handler)
        {
            var result = handler as IRoleMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a IRoleMgr.",
                handler.GetType().FullName);
            return result;
        }
        public static ITargetMgr GetITargetMgr(IEntitiesHandler handler)
        {
            var result = handler as ITargetMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a ITargetMgr.",
                handler.GetType().FullName);
            return result;
        }
        public static IUserCredsMgr GetIUserCredsMgr(IEntitiesHandler handler)
        {
            var result = handler as IUserCredsMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a IUserCredsMgr.",
                handler.GetType().FullName);
            return result;
        }
        public static IConnectorMgr GetIConnectorMgr(IEntitiesHandler handler)
        {
            var result = handler as IConnectorMgr;
            Log.OData.DbgAssertFormat(result != null, "FATAL: Wrong IEntitiesHandler '{0}' in WebAPI Controller container! Should be a IConnectorMgr.",
                handler.GetType().FullName);
            return result;
        }

        /// <summary>
        /// Converts an entity to a queryable. Returns an empty queryable if entity is null.
        /// </summary>
        public static IQueryable<T> AsQueryable<T>(T entity = null) where T : class
        {
            // Example: AsQueryable<GlobalSettings>(null) yields an empty sequence, so an OData
            // read returns an empty collection instead of an error, while a non-null entity yields
            // a sequence of one. The class constraint is what allows the null default.
            var list = new List<T>();
            if (entity != null)
                list.Add(entity);
            return list.AsQueryable();
        }

        public static String GenerateTagIDs(IEntitiesHandler handler, String LIST_TagNames)
        {
            // Passes the tag-name list to ISystem.UNSYNC_GrantTagNames and returns its string
            // unchanged; a handler that is not an ISystem makes GetISystem return null here.
            return GetISystem(handler).UNSYNC_GrantTagNames(LIST_TagNames);
        }

        public static String ValidateTagIDs(IEntitiesHandler handler, String IDLIST_Tags)
        {
            // Validates against the handler's context through ModelHelper, without casting the
            // handler to any service interface.
            return ModelHelper.ValidateTagIDs(IDLIST_Tags, handler.GetCtx());
        }

        public static void RequireFullAdmin(RequestInfo reqInfo)
        {
            // Only the full Admin role passes; compare RequireAdmin, which also accepts a team
            // role.
            if (!reqInfo.Roles.IsAdminRole())
                CtrlHelper.ThrowForbiddenError("This operation requires a full ScriptRunner Admin.", AppStrings.PermissionDenied);
        }

        public static void RequireAdmin(RequestInfo reqInfo)
        {
            // Passes if either role check holds; only a caller with neither role is refused.
            if (!reqInfo.Roles.IsAdminRole() && !reqInfo.Roles.IsTeamRole())
                CtrlHelper.ThrowForbiddenError("This operation requires a ScriptRunner Admin or Team Admin.", AppStrings.PermissionDenied);
        }

        public static void DenyOperatorRole(RequestInfo reqInfo)
        {
            // Inverts the Require checks: the caller is refused when the role is present, not when
            // it is missing.
            if (reqInfo.Roles.IsOperatorRole())
                CtrlHelper.ThrowForbiddenError("Access denied for the Operator role", AppStrings.PermissionDenied);
        }

        public static void DenyEndUserRole(RequestInfo reqInfo)
        {
            if (reqInfo.Roles.IsEndUserRole())
                CtrlHelper.ThrowForbiddenError("Access denied for the EndUser role", AppStrings.PermissionDenied);
        }

        public static void ThrowTeamDeniedReference(string elemtype, string deniedhint)
        {
            // Example: ("Tag", "x") gives "Permission denied - Tag reference 'x'." The message is
            // logged as a warning and raised as a general Web API error rather than a forbidden
            // error.
            string msg = String.Format("Permission denied - {0} reference '{1}'.", elemtype, deniedhint);
            Log.WebAPI.Warn("Throwing WebAPIError: " + msg);
            CtrlHelper.ThrowWebAPIError(msg);
        }
        
        public static void DenyRolesExcept(RequestInfo reqInfo, string permission, string typename)
        {
            // Refuses unless the caller's roles allow the given permission; the error message
            // lists the caller's AllowedRoles, joined with commas.
            if(!reqInfo.Roles.IsInAllowedRole(permission))  // Only grant access for 'permission'
                CtrlHelper.ThrowForbiddenError(
                    String.Format("{0} GET access denied: '{1}' permission missing ({2}).", typename, permission, 
                        String.Join(", ", reqInfo.Roles.AllowedRoles)), AppStrings.PermissionDenied);
        }

        /// <summary>
        /// Returns a Zombie clone of JobControl entity with readonly Details fetched from DB.
        /// </summary>
        public static JobControl GetJobControlDetailsZombie(IEntitiesHandler handler, JobControl entity)
        {
            // The clone, not the stored entity, receives the Details from ISystem, so the stored
            // entity is not changed by the fetch.
            var result = BaseEntity.CloneToZombie<JobControl>(entity, true, true);
            ODataHelper.GetISystem(handler).GetJobControlDetails(result);
            return result;
        }
    }
}
