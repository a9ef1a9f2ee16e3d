using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
namespace Com.JalteRix.VSR.Base.ModelData
{
    /// <summary>
    /// Provides functions to transfer scripts, parameters and actions between server domains.
    /// </summary>
    public static class ImportHelper
    {
        #region Public
        /// <summary>
        /// Matches by ExtRef prefix. An empty prefix would match every script, so it returns an
        /// empty list instead.
        /// </summary>
        public static List<ScriptProxy> GetMatchingScripts(EntityContext ctx, string scriptref)
        {
            // Return empty list on empty search string
            if (string.IsNullOrEmpty(scriptref))
            {
                return new List<ScriptProxy>();
            }
            // Find script proxies by reference
            var scripts = ctx.GetEntities<ScriptProxy>().Where(p => p.ExtRef.StartsWith(scriptref));
            return scripts.ToList();
        }

        /// <summary>
        /// Adds entity instances of specified tag to given lists.
        /// </summary>
        /// <param name="ctx">Given entity context.</param>
        /// <param name="tagname">Tag name to match.</param>
        /// <param name="outActions">List of ActionContextItems to be added to.</param>
        /// <param name="outSels">List of ISelections to be added to.</param>
        /// <param name="outScripts">List of ScriptProxies to be added to.</param>
        /// <returns>Number of instances found.</returns>
        public static int AddTaggedEntities(EntityContext ctx, string tagname, List<ActionContextItem> outActions, List<ISelection> outSels, List<ScriptProxy> outScripts)
        {
            // The tag lookup ignores case. An empty name or unknown tag returns 0 and leaves the
            // lists untouched.
            var tag = _GetTagItem(tagname, ctx);

            if (tag == null) { return 0; }

            // These queries are lazy. AddRange enumerates them once and Count() enumerates them
            // again for the return value.
            var actions = ctx.GetEntities<ActionContextItem>().Where(a => IDList.ContainsID(a.IDLIST_Tags, tag.ID));
            var sels = ctx.GetEntities<ISelection>().Where(s => IDList.ContainsID(s.IDLIST_Tags, tag.ID));
            var scripts = ctx.GetEntities<ScriptProxy>().Where(s => IDList.ContainsID(s.IDLIST_Tags, tag.ID));

            outActions.AddRange(actions);
            outSels.AddRange(sels);
            outScripts.AddRange(scripts);

            // Counts include items that were already in the output lists, because nothing is
            // deduplicated here.
            return actions.Count() + sels.Count() + scripts.Count();
        }

        /// <summary>
        /// Adds all actions and selections of the given context and collects their depending scripts, parameters and selections.
        /// </summary>
        /// <returns>Number of analyzed parameter values.</returns>
        public static int AnalyzeDependencies(EntityContext ctx, List<ActionContextItem> outActions, List<ISelection> outSels, List<ScriptProxy> outScripts, List<ParamProxy> outParams)
        {
            // Appends to whatever the lists already hold, and the overload below then analyzes
            // every entry, including earlier ones.
            outActions.AddRange(ctx.GetEntities<ActionContextItem>());
            outSels.AddRange(ctx.GetEntities<ISelection>());
            return AnalyzeDependencies(outActions, outSels, outScripts, outParams);
        }

        /// <summary>
        /// Collects the scripts, parameters and selections the given actions depend on.
        /// </summary>
        /// <param name="inActions">Actions to analyze.</param>
        /// <param name="outSels">List of depending selections.</param>
        /// <param name="outScripts">List of depending scripts.</param>
        /// <param name="outParams">List of depending parameters.</param>
        /// <returns>Number of analyzed parameter values.</returns>
        public static int AnalyzeDependencies(List<ActionContextItem> inActions, List<ISelection> outSels, List<ScriptProxy> outScripts, List<ParamProxy> outParams)
        {
            // Throws on the first action that is not an ActionContext or has no script. Scripts,
            // params and selections are added only once each. After the loop, the collected
            // selections are scanned for their query scripts.
            int valuesCount = 0;

            Log.ASR.InfoFormat("Analyzing dependencies: {0} Actions...", inActions.Count);
            foreach (ActionContextItem action in inActions)
            {
                // Cast Action
                ActionContext actionctx = action as ActionContext;

                // ActionScript
                if (actionctx == null)
                {
                    // _ThrowError always throws, so the code below never sees a null actionctx or
                    // scriptProxy.
                    _ThrowError($"Action {action.ToStringD()}: Unexpected type!");
                }

                // ProxyScript
                ScriptProxy scriptProxy = action.MyScriptProxy;

                if (scriptProxy == null)
                {
                    _ThrowError($"Action {action.ToStringD()}: Script missing!");
                }

                // Analyze action
                Log.ASR.InfoFormat("Action {0}...", action.ToStringD());

                // Add action script dependent script
                _AddDependingScript(scriptProxy, outScripts, outParams);

                // Add action script dependent params + sels
                valuesCount += _CheckDependingValues(actionctx, outParams, outSels);

                // Add action profile script
                if (action.MyProfileScriptProxy != null)
                {
                    Log.ASR.InfoFormat("  Profile {0}...", action.MyProfileScriptProxy.ExtRef);

                    _AddDependingScript(action.MyProfileScriptProxy, outScripts, outParams);
                }

                // Add action mm profile scripts
                foreach (ScriptProxy profilescript in action.MyMMProfileScriptProxies)
                {
                    if (profilescript != null)
                    {
                        Log.ASR.InfoFormat("  Profile {0}...", profilescript.ExtRef);

                        _AddDependingScript(profilescript, outScripts, outParams);
                    }
                }
            }

            // Check depending objects
            AnalyzeDependencies(outSels, outScripts, outParams);

            // Counts every argument of every action, even when the same ParamProxy was already
            // listed.
            return valuesCount;
        }

        /// <summary>
        /// Only QueryScripted selections contribute, and only their script. Other selection types
        /// are skipped without error.
        /// </summary>
        public static void AnalyzeDependencies(List<ISelection> inSels, List<ScriptProxy> outScripts, List<ParamProxy> outParams)
        {
            Log.ASR.InfoFormat("Analyzing dependencies: {0} Queries...", inSels.Count);
            foreach (ISelection sel in inSels)
            {
                // Cast QueryScripted
                QueryScripted qsel = sel as QueryScripted;

                if (qsel != null)
                {
                    // QueryScript
                    if (qsel.MyScriptProxy == null)
                    {
                        _ThrowError($"Query {qsel.ToStringD()}: Script missing!");
                    }

                    ScriptProxy scriptProxy = qsel.MyScriptProxy;

                    // Add dependent query script
                    Log.ASR.InfoFormat("Query {0} = Script {1}...", qsel.ToStringD(), scriptProxy.ExtRef);
                    _AddDependingScript(scriptProxy, outScripts, outParams);
                }
            }
        }

        private static int _CheckDependingValues(ActionContext action, List<ParamProxy> srcParams, List<ISelection> srcSels)
        {
            // Snapshot of the arguments, so the returned count matches the values walked.
            var values = action.MyArguments.ToList();

            // Go through action paramters
            foreach (ParamValueItem param in values)
            {
                // Proxy
                ParamProxy paramProxy = param.MyParamProxy;
                if (paramProxy == null)
                {
                    _ThrowError($"Action {action.ToStringD()} ParamValue {param.ToStringD()}: Missing ParamProxy!");
                }

                // Add parameter proxy
                Log.ASR.InfoFormat("  Value {0} = {1}", param.ToStringD(), paramProxy.ExtRef);
                _TryAddInstance(srcParams, paramProxy);

                // Check query reference
                if (param is ParamQueryRef)
                {
                    var queryRef = param as ParamQueryRef;

                    if (queryRef.MySelection == null)
                    {
                        _ThrowError($"Action {action.ToStringD()} Query reference {queryRef.ToStringD()}: Missing Query!");
                    }

                    // Add selection
                    Log.ASR.InfoFormat("    Query {0}", queryRef.MySelection.ToStringD());
                    _TryAddInstance(srcSels, queryRef.MySelection);
                }
            }

            // Add selection choice
            var choice = action.MySelectionChoice;
            // The selection choice joins the same list as query references, so it is transferred
            // as a query too.
            if (choice != null)
            {
                Log.ASR.InfoFormat("  Choice {0}", choice.ToStringD());
                _TryAddInstance(srcSels, choice);
            }

            return values.Count;
        }

        /// <summary>
        /// Adds the script to the script list.
        /// </summary>
        private static bool _AddDependingScript(ScriptProxy script, List<ScriptProxy> srcScripts, List<ParamProxy> srcParams)
        {
            // False for null or an already listed script. Only a first addition is logged.
            bool ret = _TryAddInstance(srcScripts, script);
            if (ret)
            {
                Log.ASR.InfoFormat("   Script {0}", script.ExtRef);
            }
            return ret;
        }

        /// <summary>
        /// Transfers selections from one server to another.
        /// </summary>
        /// <param name="dstctx">Destination domain entity context.</param>
        /// <param name="srcActions">Source domain actions.</param>
        /// <param name="srcSels">Source domain selections.</param>
        /// <param name="srcScripts">Source domain scripts.</param>
        /// <param name="srcParams">Source domain parameters.</param>
        /// <param name="tagname">Tag target instances with provided tag name.</param>
        /// <param name="whatif">Transfer into a copy of the destination domain entity context.</param>
        /// <returns>Number of transferred parameter values.</returns>
        public static int Transfer(EntityContext dstctx, ActionContextItem[] srcActions, ISelection[] srcSels, ScriptProxy[] srcScripts, ParamProxy[] srcParams, string tagname = "", bool whatif = false)
        {
            // With whatif, all writes go to a new EntityContext built from dstctx. A throw partway
            // leaves entities already created in ctx.
            EntityContext ctx = whatif ? new EntityContext(dstctx) : dstctx;

            // Optional: Transfer tagname
            var dstTag = _TransferTagItem(tagname, ctx);

            // Transfer scripts
            Log.ASR.InfoFormat("Transferring {0} ScriptProxy and {1} ParamProxy instances...", srcScripts.Length, srcParams.Length);
            // Proxies come first. The returned arrays are index-parallel to the source arrays, and
            // queries and actions map references through that pairing.
            ScriptProxy[] dstScripts = _TransferScriptProxies(srcScripts, ctx);
            ParamProxy[] dstParams = _TransferParamProxies(srcParams, ctx);

            // Transfer sels
            Log.ASR.InfoFormat("Transferring {0} Query instances...", srcSels.Length);
            // Queries are transferred before actions because choices and query references in
            // actions look up dstSels.
            ISelection[] dstSels = _TransferQueries(srcSels, ctx, srcScripts, dstScripts, dstTag);

            // Transfer actions
            Log.ASR.InfoFormat("Transferring {0} Action instances...", srcActions.Length);
            // Every script, param and selection an action references must be in the source arrays,
            // otherwise the lookup throws. The lists built by AnalyzeDependencies meet this.
            var valuesCount = _TransferActions(ctx, srcActions, srcSels, dstSels, srcScripts, dstScripts, srcParams, dstParams, dstTag);

            // Actions and queries are logged as source counts. Values are the number actually
            // transferred.
            Log.ASR.InfoFormat("...{0} Actions with {1} Values, {2} Queries transferred.", srcActions.Length, valuesCount, srcSels.Length);

            return valuesCount;
        }
        #endregion
        #region Transfer Private
        /// <summary>
        /// Transfers ActionContextItem instances.
        /// </summary>
        private static int _TransferActions(EntityContext dstctx, ActionContextItem[] srcActions, ISelection[] srcSels, ISelection[] dstSels, ScriptProxy[] srcScripts, ScriptProxy[] dstScripts, ParamProxy[] srcParams, ParamProxy[] dstParams, TagItem tag = null)
        {
            int valuesCount = 0; // overall count of transferred parameter values

            foreach (ActionContextItem action in srcActions)
            {
                // Cast Action
                ActionContext actionctx = action as ActionContext;

                // ActionScript
                if (actionctx == null)
                {
                    _ThrowError($"{action.ToStringD()}: Unexpected type!");
                }

                // Transfer raw action
                ActionContext xferAction = _TransferActionRAW(actionctx, dstctx, tag);

                // Set script
                Log.ASR.InfoFormat("{0} -> {1}...", actionctx.ToStringD(), xferAction.ToStringD());
                // The script must appear in srcScripts, otherwise the lookup throws.
                xferAction.MyScriptProxy = _GetTransferedInstance(srcScripts, actionctx.MyScriptProxy, dstScripts);
                Log.ASR.InfoFormat("  Script {0} = {1}", xferAction.MyScriptProxy.ToStringD(), xferAction.MyScriptProxy.ExtRef);

                // Set profile script
                if (actionctx.MyProfileScriptProxy != null)
                {
                    xferAction.MyProfileScriptProxy = _GetTransferedInstance(srcScripts, actionctx.MyProfileScriptProxy, dstScripts);
                    Log.ASR.InfoFormat("  Profile {0} = {1}", xferAction.MyProfileScriptProxy.ToStringD(), xferAction.MyProfileScriptProxy.ExtRef);
                }

                // Set mm profile scripts
                List<ScriptProxy> nulllist = new List<ScriptProxy>();
                foreach (ScriptProxy profilescript in actionctx.MyMMProfileScriptProxies)
                {
                    // Null profile entries map to null and keep their position.
                    nulllist.Add(_GetTransferedInstance(srcScripts, profilescript, dstScripts));
                }
                // Rebuilt from mapped instances so the list holds destination IDs instead of the
                // cloned source IDs.
                xferAction.IDLIST_MyMMProfileScriptProxies = IDList.ToSerializedIDs(nulllist);
                Log.ASR.InfoFormat("  Profiles '{0}' -> '{1}'", actionctx.IDLIST_MyMMProfileScriptProxies, xferAction.IDLIST_MyMMProfileScriptProxies);

                // Selection choice
                if (actionctx.MySelectionChoice != null)
                {
                    // Looked up as ISelection because the query list is typed that way, then cast
                    // back.
                    xferAction.MySelectionChoice = _GetTransferedInstance(srcSels, actionctx.MySelectionChoice as ISelection, dstSels) as SelectionChoice;
                    Log.ASR.InfoFormat("  Choice {0} -> {1}", actionctx.MySelectionChoice.ToStringD(), xferAction.MySelectionChoice.ToStringD());
                }

                // Raw param values (not all entity properties are handled/transferred)
                foreach (var param in actionctx.MyArguments)
                {
                    // Each value is cloned into dstctx and relinked to the new action and
                    // destination proxy.
                    ParamValueItem xferParamVal = param.CloneToContext(dstctx);
                    xferParamVal.MyAction = xferAction;
                    xferParamVal.MyParamProxy = _GetTransferedInstance(srcParams, param.MyParamProxy, dstParams);
                    Log.ASR.InfoFormat("  Value {0} = {1}", xferParamVal.ToStringD(), xferParamVal.MyParamProxy.ExtRef);

                    valuesCount++;

                    // Transfer paramvalue dependencies
                    if (param is ParamQueryRef)
                    {
                        var src = param as ParamQueryRef;
                        var dst = xferParamVal as ParamQueryRef;

                        dst.MySelection = _GetTransferedInstance(srcSels, src.MySelection, dstSels);
                        Log.ASR.InfoFormat("    ParamQueryRef: {0} -> {1}", src.MySelection.ToStringD(), dst.MySelection.ToStringD());

                        // Input refs are a serialized ID list, so they are remapped by ID rather
                        // than by instance.
                        dst.IDLIST_MyMMInputRefs = _GetTransferedIDs(srcParams, src.IDLIST_MyMMInputRefs, dstParams);
                        Log.ASR.InfoFormat("        InputRefs: {0} -> {1}", src.IDLIST_MyMMInputRefs, dst.IDLIST_MyMMInputRefs);
                    }

                    if (param is ParamCredentialRef)
                    {
                        var dst = xferParamVal as ParamCredentialRef;

                        // Credential references are not carried across; they must be set again in
                        // the destination.
                        dst.CredName = "";
                        dst.MyUserCredential = null;
                    }
                }
            }

            return valuesCount;
        }
        #endregion
        #region SERIALIZING
        /// <summary>
        /// Each ID is mapped by its index in srcParams. E.g. srcParams IDs 10, 20 and dstParams IDs
        /// 110, 120 turn a list holding 20 into one holding 120. NullID stays NullID, and an ID not
        /// in srcParams throws.
        /// </summary>
        private static string _GetTransferedIDs(ParamProxy[] srcParams, string inputrefs, ParamProxy[] dstParams)
        {
            // Parse ids
            var ids = IDList.ToIDs(inputrefs);

            // Transform: Transfer entity instances
            ids = ids.Select<long, long>(id => _GetTransferedInstance(srcParams, id, dstParams));

            // Serialize ids
            return IDList.ToSerializedIDs(ids);
        }
        #endregion
        #region SERIALIZING
        /// <summary>
        /// Transfers a destination action from a given source action.
        /// </summary>
        private static ActionContext _TransferActionRAW(ActionContext srcAction, EntityContext dstctx, TagItem tag = null)
        {
            // Transfer ActionScript instance
            var dstAction = srcAction.CloneToContext(dstctx);
            // Credentials are not carried into the destination.
            dstAction.MyUserCredential = null;
            // Tabs and tags become only the transfer tag, or empty when no tag was given.
            dstAction.IDLIST_Tabs = tag != null ? IDList.ToSerializedIDs(tag.ID) : "";
            dstAction.IDLIST_Tags = tag != null ? IDList.ToSerializedIDs(tag.ID) : "";

            // Transfer targets
            foreach (var target in srcAction.MyTargets)
            {
                // Only targets with a negative ID are recreated, keeping that same ID in ToN_ID.
                // All other targets are dropped.
                if (target.ID < 0)
                {
                    var dstTarget = dstctx.CreatePublishedEntity<MNActionTarget>();
                    dstTarget.MyActionContext = dstAction;
                    dstTarget.ToN_ID = target.ID;
                }
            }

            // Zero out statistics
            dstAction.AvgRuntime = 0;
            dstAction.LastStartUTC = default(System.DateTime);
            dstAction.Owner = "";
            dstAction.StartedCount = 0;

            return dstAction;
        }
        /// <summary>
        /// Transfers query instances from given source to destination array.
        /// </summary>
        private static ISelection[] _TransferQueries(ISelection[] srcSels, EntityContext dstctx, ScriptProxy[] srcScripts, ScriptProxy[] dstScripts, TagItem tag = null)
        {
            // New recognized/supported query types need to be added here!
            ISelection[] dstSels = new ISelection[srcSels.Length];
            // dstSels is index-parallel to srcSels, which the action transfer relies on.
            for (int i = 0; i < srcSels.Length; i++)
            {
                // Generic transfer
                dstSels[i] = srcSels[i].CloneToContext(dstctx);
                Log.ASR.InfoFormat("  {0} -> {1}...", srcSels[i].ToStringD(), dstSels[i].ToStringD());

                // Query Scripted
                if (srcSels[i] is QueryScripted)
                {
                    var msrc = srcSels[i] as QueryScripted;
                    var mdst = dstSels[i] as QueryScripted;
                    // A QueryScripted must reference a script listed in srcScripts, otherwise this
                    // throws.
                    mdst.MyScriptProxy = _GetTransferedInstance(srcScripts, msrc.MyScriptProxy, dstScripts);
                    Log.ASR.InfoFormat("    Script {0} -> {1}", msrc.MyScriptProxy.ExtRef, mdst.MyScriptProxy.ToStringD());
                }

                // Select Query
                dstSels[i].IDLIST_Tags = tag != null ? IDList.ToSerializedIDs(tag.ID) : "";
                if (srcSels[i] is SelectionQuery)
                {
                    var mdst = dstSels[i] as SelectionQuery;
                    mdst.MyUserCredential = null;
                    // Only a positive target item ID is reset to 0. Zero and negative IDs are
                    // kept.
                    if (mdst.MyTargetItem_ID > 0)
                    {
                        mdst.MyTargetItem_ID = 0;
                    }
                }

                // Zero out statistics
                dstSels[i].ResponseTimeSec = 0;
            }
            return dstSels;
        }
        /// <summary>
        /// Transfers parameter proxy instances from given source to destination array.
        /// </summary>
        private static ParamProxy[] _TransferParamProxies(ParamProxy[] srcParams, EntityContext dstctx)
        {
            ParamProxy[] dstParams = new ParamProxy[srcParams.Length];
            for (int i = 0; i < srcParams.Length; i++)
            {
                // Stored at the source index, so later lookups pair source and destination by
                // position.
                dstParams[i] = ProxyHelper.GrantProxy<ParamProxy>(dstctx, srcParams[i].DisplayName, srcParams[i].ExtRef);
                Log.ASR.InfoFormat("  Parameter {0} -> {1}", srcParams[i].ExtRef, dstParams[i].ToStringD());
            }
            return dstParams;
        }
        /// <summary>
        /// Transfers script proxy instances from given source to destination array.
        /// </summary>
        private static ScriptProxy[] _TransferScriptProxies(ScriptProxy[] srcScripts, EntityContext dstctx)
        {
            ScriptProxy[] dstScripts = new ScriptProxy[srcScripts.Length];
            for (int i = 0; i < srcScripts.Length; i++)
            {
                dstScripts[i] = ProxyHelper.GrantProxy<ScriptProxy>(dstctx, srcScripts[i].DisplayName, srcScripts[i].ExtRef);
                Log.ASR.InfoFormat("  Script {0} -> {1}", srcScripts[i].ExtRef, dstScripts[i].ToStringD());

                // Tags, lock and owner are overwritten on whatever instance GrantProxy returns.
                dstScripts[i].IDLIST_Tags = "";
                dstScripts[i].Locked = false;
                dstScripts[i].LockOwner = "";
                dstScripts[i].Owner = "";
            }
            return dstScripts;
        }
        /// <summary>
        /// Transfers given tag item to a target domain.
        /// </summary>
        /// <param name="tagname">Tag name.</param>
        /// <param name="dstctx">Destination domain entity context.</param>
        private static TagItem _TransferTagItem(string tagname, EntityContext dstctx)
        {
            // No tag requested
            if (string.IsNullOrEmpty(tagname))
            {
                return null;
            }

            // Exists tag in target domain cpace?
            var dstTag = _GetTagItem(tagname, dstctx);

            // However, load or create target tag
            if (dstTag == null)
            {
                // A tag is created only when no tag with that name (ignoring case) exists,
                // otherwise the existing one is reused.
                dstTag = dstctx.CreatePublishedEntity<TagItem>();
                dstTag.DisplayName = tagname;
            }

            return dstTag;
        }
        /// <summary>
        /// Matches DisplayName ignoring case with invariant culture and takes the first match if
        /// several exist.
        /// </summary>
        private static TagItem _GetTagItem(string tagname, EntityContext ctx)
        {
            // Try parameter first
            if (string.IsNullOrEmpty(tagname))
            {
                return null;
            }

            // Exists tag?
            var tag = ctx.GetEntities<TagItem>().Where(t => t.DisplayName.Equals(tagname, System.StringComparison.InvariantCultureIgnoreCase)).FirstOrDefault();
            return tag;
        }
        #endregion
        #region MISC
        /// <summary>
        /// If the supplied instance is not contained in the list, try to add it.
        /// </summary>
        private static bool _TryAddInstance<EntityType>(List<EntityType> sels, EntityType sel)
        {
            // Fail on invalid instance
            if (sel == null) { return false; }

            // Skip duplicates
            if (sels.Contains(sel)) { return false; }

            // Try to add
            sels.Add(sel);
            return true;
        }
        /// <summary>
        /// Returns the target instance corresponding to the given source instance from given target list using the same list index as the source.
        /// </summary>
        /// <param name="src">Source array.</param>
        /// <param name="entity">Entity instance within source array to be mapped.</param>
        /// <param name="dst">Target instance array to map from.</param>
        private static EntityType _GetTransferedInstance<EntityType>(EntityType[] src, EntityType entity, EntityType[] dst) where EntityType : BaseEntity
        {
            // Null Entities within the source array is allowed and returns null
            if (entity == null)
            {
                // A null entity maps to null rather than failing.
                return null;
            }

            // Fail on different source and target array length
            Log.ASR.DbgAssertFormat(src.Length == dst.Length, "Unmatching transfer lists of type {0} ({1} <> {2})!", entity.ClassName, src.Length, dst.Length);

            // The first matching index wins, so the same instance listed twice always maps to its
            // first destination.
            for (int i = 0; i < src.Length; i++)
            {
                // Return matching entity instances
                if (src[i] == entity)
                {
                    return dst[i];
                }
            }

            // Log error
            _ThrowError($"Element missing in transfer list: {entity.ToStringD()}");

            // Unreachable, because _ThrowError always throws. The return is only there to satisfy
            // the compiler.
            return null;
        }
        /// <summary>
        /// Maps by ID instead of by instance and returns the destination ID at the same index.
        /// </summary>
        private static long _GetTransferedInstance<EntityType>(EntityType[] src, long srcID, EntityType[] dst) where EntityType : BaseEntity
        {
            // Keep null reference ids
            if (srcID == WellKnownIDs.NullID)
            {
                return WellKnownIDs.NullID;
            }
            Log.ASR.DbgAssertFormat(src.Length > 0, "Empty transfer lists of type {0}!", typeof(EntityType).Name);
            Log.ASR.DbgAssertFormat(src.Length == dst.Length, "Unmatching transfer lists of type {0} ({1} <> {2})!", src[0].ClassName, src.Length, dst.Length);

            for (int i = 0; i < src.Length; i++)
            {
                if (src[i].ID == srcID)
                {
                    return dst[i].ID;
                }
            }
            _ThrowError($"Element missing in transfer list: {BaseEntity.DbgString<EntityType>(srcID)}");

            // Unreachable, because _ThrowError always throws.
            return WellKnownIDs.NullID;
        }
        /// <summary>
        /// Logs first so the message is recorded even if a caller swallows the plain
        /// System.Exception.
        /// </summary>
        private static void _ThrowError(string error)
        {
            Log.ASR.Error(error);
            throw new System.Exception(error);
        }
        #endregion
    }
}
