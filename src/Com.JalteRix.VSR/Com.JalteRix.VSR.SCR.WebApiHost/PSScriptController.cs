/*
 * Serves PSScript entities over OData to callers with the ScriptEditor role, through the inherited
 * query and update logic of AuthorizedController plus navigation getters and custom POST actions.
 * Navigation getters load the parent script by key, read-check the related objects, fill their
 * computed properties and hand them back as queryables so EnableQuery can apply the client's query
 * options. RegisterActions declares the action names, parameters and return sets on the model
 * builder, and the action methods read those same parameter names back. The script service calls
 * in these methods run inside a locker keyed by type schema and method name, and the writing
 * actions then save the context and log elapsed time. Deletes are refused, and updates only
 * forward tag changes to the script service.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Builder;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    // Controllers serving OData versions of standard model data - usually
    // authorized users = owners, or "advanced users".
    [AllowRole(Roles = "ScriptEditor")]
    public class PSScriptController : AuthorizedController<PSScript>
    {
        /// <summary>
        /// The base constructor receives the entities handler first, then the policy flags are set;
        /// any added constructor must also call the initializer, or the flags keep their base
        /// values.
        /// </summary>
        public PSScriptController(IEntitiesHandler handler)
            : base(handler)
        {
            Initialize_PSScriptController();
        }

        // Initializer called by each constructor.
        private void Initialize_PSScriptController()
        {
            // Flags read by the base controller: the set accepts writes and is marked owner-only.
            IsPolicyReadOnly = false;
            IsPolicyOwnerOnly = true;
        }

        /// <summary>
        /// The role check comes before delegating to the base query; GetMyScripts repeats it
        /// because it returns the same query through an action.
        /// </summary>
        public override IQueryable<PSScript> Get()
        {
            // Securit filtering for collection value
            ODataHelper.DenyRolesExcept(GetRequestInfo(), "ScriptEditor", TypeSchema.ClassName);
            return base.Get();
        }

        /*------------------------------------# Navigation properties #------------------------------------*/

        [EnableQuery]
        public ScriptProxy GetMyScriptProxy([FromODataUri] long key)
        {
            // GetEntityOrThrow fails on an unknown key before navigation is touched, and the read
            // check is applied to the related proxy itself, not only to its parent script.
            var scriptProxy = GetEntityOrThrow(key).GetMyScriptProxy();
            CheckReadOrThrow(scriptProxy);
            BaseEntity.SetComputedProps(scriptProxy);
            return scriptProxy;
        }

        /// <summary>
        /// Same pattern as GetMyScriptProxy for a collection; AsQueryable lets EnableQuery apply
        /// options such as $filter or $top to the in-memory result.
        /// </summary>
        [EnableQuery]
        public IQueryable<ScriptFunction> GetScriptFunctions([FromODataUri] long key)
        {
            var scriptFunctions = GetEntityOrThrow(key).GetScriptFunctions();
            CheckReadOrThrow(scriptFunctions);
            BaseEntity.SetComputedProps(scriptFunctions);
            return scriptFunctions.AsQueryable();
        }

        [EnableQuery]
        public IQueryable<ScriptParameter> GetMyScriptParameters([FromODataUri] long key)
        {
            var scriptParameters = GetEntityOrThrow(key).GetMyScriptParameters();
            CheckReadOrThrow(scriptParameters);
            BaseEntity.SetComputedProps(scriptParameters);
            return scriptParameters.AsQueryable();
        }

        /// <summary>
        /// Returns the script's ActionContextItem list through the same load, check and compute
        /// steps.
        /// </summary>
        [EnableQuery]
        public IQueryable<ActionContextItem> GetRT_MyActions([FromODataUri] long key)
        {
            var actionContextItems = GetEntityOrThrow(key).GetRT_MyActions();
            CheckReadOrThrow(actionContextItems);
            BaseEntity.SetComputedProps(actionContextItems);
            return actionContextItems.AsQueryable();
        }

        /*------------------------------------# Actions #-------------------------------------------*/

        // Register known actions with schema builder.
        internal static int RegisterActions(ODataConventionModelBuilder modelBuilder)
        {
            // Action and parameter names here must match the keys indexed in the action methods,
            // e.g. "Lock" in GetScriptContent; ODataActionParameters is a dictionary, so a
            // mismatched name throws when read.
            int actions = 0;
            var actionCSC = modelBuilder.EntityType<PSScript>().Action("GetScriptContent");
            actionCSC.Parameter<bool>("Lock");
            // RawData carries the script bytes as a Base64 string rather than as raw binary.
            actionCSC.ReturnsCollectionFromEntitySet<RawData>("RawData");
            ++actions;
            var actionSSC = modelBuilder.EntityType<PSScript>().Action("SetScriptContent");
            actionSSC.Parameter<string>("ContentBase64");
            actionSSC.Parameter<bool>("Unlock");
            actionSSC.Parameter<string>("CIComment");
            actionSSC.ReturnsCollectionFromEntitySet<PSScript>("PSScript");
            ++actions;
            // Collection actions are bound to the entity set, not to one entity, which is why
            // GetMyScripts and CreateScript take no key.
            var actionMS = modelBuilder.EntityType<PSScript>().Collection.Action("GetMyScripts");
            actionMS.ReturnsCollectionFromEntitySet<PSScript>("PSScript");
            ++actions;
            var actionSH = modelBuilder.EntityType<PSScript>().Action("GetScriptHistory");
            actionSH.ReturnsCollectionFromEntitySet<RawData>("RawData");
            ++actions;
            var actionCPS = modelBuilder.EntityType<PSScript>().Collection.Action("CreateScript");
            actionCPS.Parameter<string>("Name");
            actionCPS.Parameter<long>("OwnerID");
            actionCPS.Parameter<string>("RT_Tags");
            actionCPS.Parameter<string>("ContentBase64");
            actionCPS.ReturnsCollectionFromEntitySet<PSScript>("PSScript");
            ++actions;
            Log.OData.InfoFormat("PSScriptController: {0} OData actions registered.", actions);
            // The count is five with the current registrations and is only used for the log line.
            return actions;
        }

        /// <summary>
        // Downloads script, with optional checkout
        // [POST] entityset/PSScript(<ScriptID>)/Com.JalteRix.VSR.SCR.WebApiHost.GetScriptContent
        /*!
         <?xml version="1.0" encoding="utf-8"?>
         <entry xmlns="http://www.w3.org/2005/Atom" xmlns:d="http://schemas.microsoft.com/ado/2007/08/dataservices" xmlns:m="http://schemas.microsoft.com/ado/2007/08/dataservices/metadata" xml:base="http://localhost:8757/">
           <content type="application/xml">
             <m:properties>
               <d:Lock>false</d:Lock>
             </m:properties>
           </content>
         </entry>
         */
        /// <param name="parameters">
        ///   Lock:  true to lock and download, or false to download only
        ///
        /// </param>
        /// <returns>
        ///   Content as byte array in Base64 in RawData entity
        ///
        /// </returns>
        [HttpPost]
        public IHttpActionResult GetScriptContent([FromODataUri] long key, ODataActionParameters parameters)
        {
            // Timer started first so the logged elapsed time covers the whole request, locker wait
            // included.
            var runtime = new Com.JalteRix.Util.Util.ASRuntime();
            var entity = GetEntityOrThrow(key);   // Already read-checked
            // Unboxing cast: a missing or non-boolean Lock value throws before any service call.
            var lockIt = (bool)parameters["Lock"];
            var scriptSvc = ODataHelper.GetISystem(_Context);
            var requestInfo = GetRequestInfo();
            // Owner visibility is checked in addition to the read check done by GetEntityOrThrow.
            if (!requestInfo.Roles.IsOwnerVisible(entity))
            {
                CtrlHelper.ThrowForbiddenError(string.Format("Account not authorized: {0}", requestInfo.Roles.AccountNames));
            }
            byte[] content;

            // The locker is disposed right after the single statement it guards, so only the
            // service call is serialized; encoding and logging run outside it.
            using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name, 1, 5))
                content = scriptSvc.GetScriptContent(requestInfo, entity, lockIt);
            // Only a check-out changes persisted state, so a plain download skips SaveChanges.
            if (lockIt) _Context.SaveChanges(false);
            RawData result = new RawData();
            // Example: content bytes 0x61 0x62 become the string "YWI=".
            result.Data = Convert.ToBase64String(content);
            Log.OData.InfoFormat("[{0}] {1} exported ({2}'{3}' {4}).", IdentityName(),
                                   entity, (lockIt ? "check-out " : ""), entity.GUID, runtime.Elapsed);
            // A single RawData is wrapped as a queryable to match the collection return declared
            // in RegisterActions.
            return Ok(ODataHelper.AsQueryable(result));
        }

        /// <summary>
        // Uploads script
        // [POST] entityset/PSScript(<ScriptID>)/Com.JalteRix.VSR.SCR.WebApiHost.SetScriptContent
        /*!
         <?xml version="1.0" encoding="utf-8"?>
         <entry xmlns="http://www.w3.org/2005/Atom" xmlns:d="http://schemas.microsoft.com/ado/2007/08/dataservices" xmlns:m="http://schemas.microsoft.com/ado/2007/08/dataservices/metadata" xml:base="http://localhost:8757/">
           <content type="application/xml">
             <m:properties>
               <d:ContentBase64>YQBiAGMAZABlAGYAZwBoAGkAagBrAGwAbQBuAG8AcABxAHIAcwB0AHUAdgB3AHgAeQB6AA==</d:ContentBase64>
               <d:Unlock>true</d:Unlock>
               <d:CIComment>Import via REST</d:CIComment>
             </m:properties>
           </content>
         </entry>
         */
        /// <param name="parameters">
        ///   ContentBase64: script file as byte array in Base64
        ///   Unlock:        true/false, check-in at the end or leave
        ///   CIComment:     optional check-in comment
        ///
        /// </param>
        /// <returns>
        ///   The updated PSScript entity.
        ///
        /// </returns>
        [HttpPost]
        public IHttpActionResult SetScriptContent(
            [FromODataUri] long key,
            ODataActionParameters parameters)
        {
            var runtime = new Com.JalteRix.Util.Util.ASRuntime();
            var entity = GetEntityOrThrow(key);   // Already read-checked
            var contentBase64 = (string)parameters["ContentBase64"];
            // Unboxing cast like Lock in GetScriptContent; ciComment is read as a string and may
            // be null.
            var unlock = (bool)parameters["Unlock"];
            var ciComment = (string)parameters["CIComment"];
            var scriptSvc = ODataHelper.GetISystem(_Context);
            var requestInfo = GetRequestInfo();
            if (!requestInfo.Roles.IsOwnerVisible(entity))
            {
                CtrlHelper.ThrowForbiddenError(string.Format("Account not authorized: {0}", requestInfo.Roles.AccountNames));
            }
            using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name, 1, 5))
            {
                // Decoding happens inside the locker; malformed Base64 throws FormatException
                // before SetScriptContent is called, so nothing is stored.
                byte[] content = Convert.FromBase64String(contentBase64);
                scriptSvc.SetScriptContent(requestInfo, entity, content, unlock, ciComment);
                // Computed properties are refreshed after the content change so the returned
                // entity reflects it.
                entity.SetComputedProps();
            }
            // Saved after the locker is released, whether or not the script was checked in.
            _Context.SaveChanges(false);
            Log.OData.InfoFormat("[{0}] {1} imported ({2}'{3}' {4}).", IdentityName(),
                                   entity, (unlock ? "check-in " : ""), entity.GUID, runtime.Elapsed);
            return Ok(ODataHelper.AsQueryable(entity));
        }

        /// <summary>
        // Downloads script history
        // [POST] entityset/PSScript(<ScriptID>)/Com.JalteRix.VSR.SCR.WebApiHost.GetScriptHistory
        /*!
         <?xml version="1.0" encoding="utf-8"?>
         <entry xmlns="http://www.w3.org/2005/Atom" xmlns:d="http://schemas.microsoft.com/ado/2007/08/dataservices" xmlns:m="http://schemas.microsoft.com/ado/2007/08/dataservices/metadata" xml:base="http://localhost:8757/">
           <content type="application/xml">
             <m:properties>
             </m:properties>
           </content>
         </entry>
         */
        /// <param name="parameters">
        ///   Unused.
        ///
        /// </param>
        /// <returns>
        ///   Encoded history file in RawData entity.
        ///
        /// </returns>
        [HttpPost]
        public IHttpActionResult GetScriptHistory([FromODataUri] long key, ODataActionParameters parameters)
        {
            var runtime = new Com.JalteRix.Util.Util.ASRuntime();
            PSScript entity = GetEntityOrThrow(key);  // Already read-checked
            var scriptSvc = ODataHelper.GetISystem(_Context);
            var requestInfo = GetRequestInfo();
            if (!requestInfo.Roles.IsOwnerVisible(entity))
            {
                CtrlHelper.ThrowForbiddenError(string.Format("Account not authorized: {0}", requestInfo.Roles.AccountNames));
            }
            // The history arrives from the service already as a string and is placed into RawData
            // without further encoding.
            string content;
            using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name, 1, 5))
                content = scriptSvc.GetScriptHistory(requestInfo, entity);
            RawData result = new RawData();
            result.Data = content;
            // content.Length here is the string's character count.
            Log.OData.InfoFormat("[{0}] {1} {2} Bytes history ('{3}' {4}).", IdentityName(),
                                   entity, content.Length, entity.GUID, runtime.Elapsed);
            return Ok(ODataHelper.AsQueryable(result));
        }

        [HttpPost]
        public IHttpActionResult GetMyScripts(ODataActionParameters parameters)
        {
            // Same role gate as Get; the result is the base query for the set, not filtered
            // further here.
            ODataHelper.DenyRolesExcept(GetRequestInfo(), "ScriptEditor", TypeSchema.ClassName); // security
            return Ok(base.Get());
        }

        [HttpPost]
        public IHttpActionResult CreateScript(ODataActionParameters parameters)
        {
            var runtime = new Com.JalteRix.Util.Util.ASRuntime();
            string name = (string)parameters["Name"];
            // Unboxing cast, so OwnerID must arrive as a 64-bit integer value.
            long ownerID = (long)parameters["OwnerID"];
            string tagNames = (string)parameters["RT_Tags"];
            var contentBase64 = (string)parameters["ContentBase64"];
            var scriptSvc = ODataHelper.GetISystem(_Context);
            var requestInfo = GetRequestInfo();
            // Kept outside the locker block so the code after it can tell whether the service
            // returned an entity.
            PSScript entity = null;
            using (LockerFactory.GetLocker(TypeSchema, MethodBase.GetCurrentMethod().Name, 1, 5))
            {
                byte[] content = Convert.FromBase64String(contentBase64);
                entity = scriptSvc.CreateScript(requestInfo, name, ownerID, content);
                if (entity != null)
                {
                    // Tag names from RT_Tags are turned into IDs against the context and stored on
                    // the new entity; this step is skipped when creation returned null.
                    string tagIDs = ODataHelper.GenerateTagIDs(_Context, tagNames);
                    ModelHelper.StoreTagIDs(entity, tagIDs);
                    entity.SetComputedProps();
                }
            }
            // SaveChanges runs even when no entity came back, before the failure is reported.
            _Context.SaveChanges(false);
            if (entity != null)
                Log.OData.InfoFormat("[{0}] {1} created ({2}, '{3}' {4}).", IdentityName(), entity,
                                       entity.MyOwner_ID, entity.FQScriptName, runtime.Elapsed);
            else
            {
                // A null entity is logged as a warning and then turned into a Web API error.
                Log.OData.WarnFormat("[{0}] '{1}' script created but no PSScript ({2}).", IdentityName(), name, runtime.Elapsed);
                CtrlHelper.ThrowWebAPIError(string.Format("Something failed."));
            }
            return Ok(ODataHelper.AsQueryable(entity));
        }

        /*------------------------------------# Overrides #------------------------------------*/

        public override EntitySchema TypeSchema { get { return PSScript.Schema; } }

        protected override bool BeforeDeleteEntity(PSScript entity)
        {
            // Every delete request for a PSScript is rejected with an error.
            CtrlHelper.ThrowWebAPIError("Can't delete PSScript element.");
            return false;       // Dummy, compiler doesn't know this is never reached.
        }

        /// <summary>
        /// Tag additions, changes and removals are worked out by the script service from the
        /// update's tag ID list; computed properties are refreshed only when it reports a change.
        /// </summary>
        protected override bool BeforeEntityUpdate(PSScript Update, PSScript OriginalEntity, Delta<PSScript> Patch = null)
        {
            // Creates, changes and deletes tags associated to the script
            if (ODataHelper.GetISystem(_Context)
                .ChangeScriptTags(OriginalEntity, Update.IDLIST_Tags))
                OriginalEntity.SetComputedProps();
            return false;
        }
    }
}
