/*
 * Serves ActionContext entities over OData to callers in the ActionEditor role, and refuses the
 * plain collection query. Before an update is stored, BeforeEntityUpdate restores the computed run
 * statistics from the stored entity and sets Owner from the request. It then rebuilds the tag and
 * tab ID lists and checks that any script, credential or profile scripts it references are public
 * or share the original entity's owner. Changed targets are handed to the action manager, and that
 * manager is also told about each delete and each finished update. The remaining actions return
 * one related navigation entity or list for a given key, after a read check.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Http.Controllers;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Routing;

using Microsoft.OData;
using Microsoft.Owin.Security;

using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Serialization;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Entities.Framework;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
    [AllowRole( Roles = "ActionEditor" )]
    public class ActionContextController : AuthorizedController<ActionContext> {
        public override IQueryable<ActionContext> Get() {
            // Listing goes through ActionContextItem instead. The null return is reached only if
            // the helper returns without throwing.
            CtrlHelper.ThrowWebAPIError( "No ActionContext.Get; use ActionContextItem.Get instead" );
            return null;
        }

        /// <summary>
        /// The manager is notified before the base delete check runs. The cast means an entity that
        /// is not an ActionContextItem raises InvalidCastException here.
        /// </summary>
        protected override bool BeforeDeleteEntity( ActionContext entity ) {
            ODataHelper.GetIActionMgr( _Context ).NotifyActionDeleted( (ActionContextItem) entity );

            return base.BeforeDeleteEntity( entity );
        }

        /// <summary>
        /// Returning true lets the update go ahead, and every rule broken below throws instead.
        /// </summary>
        protected override bool BeforeEntityUpdate( ActionContext Update, ActionContext OriginalEntity, Delta<ActionContext> Patch = null ) {
            // Keep computed properties
            ((ActionContextItem)Update).AvgRuntime = ((ActionContextItem)OriginalEntity).AvgRuntime;
            ((ActionContextItem)Update).LastStartUTC = ((ActionContextItem)OriginalEntity).LastStartUTC;
            ((ActionContextItem)Update).StartedCount = ((ActionContextItem)OriginalEntity).StartedCount;

            // Owner is taken from the request, so any Owner value sent in the payload is
            // overwritten.
            RequestInfo ri = GetRequestInfo();
            Update.Owner = ri.Owner;

            ((ActionContextItem)Update).IDLIST_Tags = ODataHelper.ValidateTagIDs(_Context, ((ActionContextItem)Update).IDLIST_Tags );

            // Update ActionTags if given LIST_TabNames as handshake with AdminApp
            ((ActionContextItem)Update).IDLIST_Tabs = ODataHelper.GenerateTagIDs( _Context, ((ActionContextItem)Update).LIST_TabNames );

            // If new Script owner then validate new script has same owner as original (incl allow public script)
            Int64 scriptPID = ((ActionContextItem)Update).MyScriptProxy_ID;
            // Ownership is judged against OriginalEntity, not Update, because Update's Owner has
            // just been replaced.
            if( ! ModelHelper.PublicOrHasParentOwner<ScriptProxy>( scriptPID, OriginalEntity ) ) {
                ODataHelper.ThrowTeamDeniedReference( "Script", ModelHelper.DbgGetParentOwnerError<ScriptProxy>( scriptPID, OriginalEntity ) );
            }

            // Technical justification for why user can't bind to other's credentials: Script execution would
            // need credentials of the ActionContext requester to access that resource, which the requester can't do.
            // So throw error as it should never happen.
            Int64 credentialsID = ((ActionContext)Update).MyUserCredential_ID;
            // A RunAs credential is kept only when PreferMyUserCredential is set, and it must pass
            // the same public-or-same-owner check as the script.
            if( ((ActionContext)Update).PreferMyUserCredential ) {
                if( ! ModelHelper.PublicOrHasParentOwner<UserCredentials>( credentialsID, OriginalEntity ) ) {
                    ODataHelper.ThrowTeamDeniedReference( "Credential", ModelHelper.DbgGetParentOwnerError<UserCredentials>( credentialsID, OriginalEntity ) );
                }
            } else {
                // Without the flag, a non-null ID is only reported by the debug assert. The ID is
                // then reset to NullID so it is not stored.
                Log.ASR.DbgAssertFormat( credentialsID == WellKnownIDs.NullID, "[{0}]: Ignoring RunAs credential ID {1} due to PreferMyUserCredential", OriginalEntity.ToStringD(), credentialsID );
                ((ActionContext)Update).MyUserCredential_ID = WellKnownIDs.NullID;
            }

            // Targets go to the action manager only when this patch changes them. The manager
            // receives the request info and the stored entity.
            if( HasValueChanged( Patch, ActionContextItem.SchemaProperties.RT_IDLIST_Targets ) ) {
                String idl_Targets = ((ActionContextItem)Update).RT_IDLIST_Targets;
                ODataHelper.GetIActionMgr( _Context ).ChangeActionTargets( ri, OriginalEntity, idl_Targets );
            }

            // Profile IDs are read in non-indexed form, and the proxy list is written back in the
            // same form. The profileScripts query is lazy, so it first runs inside
            // ToSerializedIDs, after the ownership check has passed.
            if( HasValueChanged( Patch, ActionContextItem.SchemaProperties.RT_IDLIST_ProfileIDs ) ) {
                bool isIndexed = false;
                IEnumerable<ScriptRef> profileRefs = IDList.ToEntities<ScriptRef>( ((ActionContextItem)Update).RT_IDLIST_ProfileIDs, _Context.GetCtx(), true, isIndexed );
                IEnumerable<ScriptProxy> profileScripts =  from profile in profileRefs select profile.MyScriptProxy;

                if( ! ModelHelper.PublicOrHaveParentOwner( profileRefs, OriginalEntity ) ) {
                    ODataHelper.ThrowTeamDeniedReference( "Profile Script", ModelHelper.DbgGetParentOwnerError( profileRefs, OriginalEntity ) );
                }

                ((ActionContextItem)Update).IDLIST_MyMMProfileScriptProxies = IDList.ToSerializedIDs( profileScripts, isIndexed );
            } else if( HasValueChanged( Patch, ActionContextItem.SchemaProperties.RT_ProfileID ) && ((ActionContextItem)Update).RT_ProfileID != WellKnownIDs.NullID ) {
                // The single-profile field is rejected only when it is changed to a non-null ID.
                // Clearing it to NullID, or leaving it unchanged, passes.
                throw new Exception( String.Format( "{0} ({1})", AppStrings.FunctionDeprecated, AppStrings.ProductName_AdminApp ) );
            }
            return true;
        }


        /// <summary>
        /// The manager receives the stored entity, not the incoming Update.
        /// </summary>
        protected override void EntityUpdated( ActionContext Update, ActionContext updatedEntity, Delta<ActionContext> Patch = null ) {
            ODataHelper.GetIActionMgr( _Context ).NotifyActionChanged( (ActionContextItem) updatedEntity );
        }


        #region Property overrides
        /// <summary>
        /// Supplies the ActionContext schema for the inherited handling of this entity type.
        /// </summary>
        public override Com.JalteRix.Util.Entities.Framework.EntitySchema TypeSchema {
            get { return Base.ModelData.ActionContext.Schema; }
        }
        #endregion


#region Initialization
        public ActionContextController( Com.JalteRix.Util.Entities.Framework.IEntitiesHandler handler )
            : base( handler ) { Initialize_ActionContextController(); }

        void Initialize_ActionContextController() {
            // These policy flags are set in the constructor, so they are fixed before any request
            // action runs.
            IsPolicyReadOnly = false;
            IsPolicyOwnerOnly = true;
        }
#endregion


        #region Add'l Function Definitions
        // GET ~/odata/ActionContextItems(key)/My[PropertyName]
        [EnableQuery]
        public IQueryable<ParamValueItem> GetMyArguments( [FromODataUri] Int64 key ) {
            // Every navigation action follows this order: load the parent by key, check read
            // access on the result, fill computed properties, and return. Wrapping the list in
            // AsQueryable lets EnableQuery apply OData query options to it in memory.
            IEnumerable<ParamValueItem> entities = GetEntityOrThrow( key ).GetMyArguments();
            CheckReadOrThrow( entities );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entities );
            return entities.AsQueryable();
        }
        [EnableQuery]
        public UserCredentials GetMyUserCredential( [FromODataUri] Int64 key ) {
          // The same pattern is used for a single related entity, which is returned as-is without
          // AsQueryable.
          UserCredentials entities = GetEntityOrThrow( key ).GetMyUserCredential();
            CheckReadOrThrow( entities );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entities );
            return entities;
        }
        [EnableQuery]
        public SelectionChoice GetMySelectionChoice( [FromODataUri] Int64 key ) {
          // Returns the one related SelectionChoice of the entity found by key, checked and with
          // computed properties set.
          SelectionChoice entities = GetEntityOrThrow( key ).GetMySelectionChoice();
            CheckReadOrThrow( entities );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entities );
            return entities;
        }
        [EnableQuery]
        public IQueryable<JobControl> GetMyJobControls( [FromODataUri] Int64 key ) {
            // The cast is needed because this and the later accessors are called on
            // ActionContextItem, not on ActionContext.
            IEnumerable<JobControl> entities = ((ActionContextItem)GetEntityOrThrow( key )).GetMyJobControls();
            CheckReadOrThrow( entities );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entities );
            return entities.AsQueryable();
        }
        [EnableQuery]
        public ScriptProxy GetMyScriptProxy( [FromODataUri] Int64 key ) {
            // Returns the proxy whose ID is what BeforeEntityUpdate checks as MyScriptProxy_ID.
            ScriptProxy entity = ((ActionContextItem)GetEntityOrThrow( key )).GetMyScriptProxy();
            CheckReadOrThrow( entity );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entity );
            return entity;
        }
        [EnableQuery]
        public ScriptItem GetRT_MyScript( [FromODataUri] Int64 key ) {
            // The RT_ accessor returns a ScriptItem rather than the ScriptProxy that
            // GetMyScriptProxy returns.
            ScriptItem entity = ((ActionContextItem)GetEntityOrThrow( key )).GetRT_MyScript();
            CheckReadOrThrow( entity );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entity );
            return entity;
        }
        [EnableQuery]
        public ScriptSequence GetMyScriptSequence( [FromODataUri] Int64 key ) {
            // Returns the related ScriptSequence through the same cast, read check and
            // computed-property steps.
            ScriptSequence entity = ((ActionContextItem)GetEntityOrThrow( key )).GetMyScriptSequence();
            CheckReadOrThrow( entity );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entity );
            return entity;
        }
        [EnableQuery]
        public ScriptProxy GetMyProfileScriptProxy( [FromODataUri] Int64 key ) {
            // Returns the single profile proxy, whose RT_ProfileID can no longer be set to a
            // non-null value through an update.
            ScriptProxy entity = ((ActionContextItem)GetEntityOrThrow( key )).GetMyProfileScriptProxy();
            CheckReadOrThrow( entity );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entity );
            return entity;
        }
        [EnableQuery]
        public IQueryable<ScriptProxy> GetMyMMProfileScriptProxies( [FromODataUri] Int64 key ) {
            // Returns the proxy list that BeforeEntityUpdate writes from RT_IDLIST_ProfileIDs.
            IEnumerable<ScriptProxy> entities = ((ActionContextItem)GetEntityOrThrow( key )).GetMyMMProfileScriptProxies();
            CheckReadOrThrow( entities );
            Com.JalteRix.Util.Entities.Framework.BaseEntity.SetComputedProps( entities );
            return entities.AsQueryable();
        }
        #endregion // Add'l Function Definitions
    } // class ActionContextController

} // namespace Com.JalteRix.VSR.SCR.WebApiHost
