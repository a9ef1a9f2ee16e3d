/*
 * Walks a script library directory tree depth-first and turns each .ps1 and .vbs file into a
 * script entity in the EntityContext, with tags, description fields, parameter sets and
 * parameters. Walk creates the root ScriptFolder, and _WalkDirectoryTree recurses through child
 * ScriptFolders, one per accepted subdirectory. A single Stats object is passed through every call
 * and collects counts. For each script, a ParamHandler records which stored parameters were
 * requested, and the ones left over are unlinked and deleted. A failure in one file or folder is
 * caught so the walk moves on to the rest.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.ExceptionHandling;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.PowerShell;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary
{
    class DirWalker
    {
        DirectoryInfo _DataRoot;
        EntityContext _Ctx;

        TagHelper _TagHlp;
        ServiceEventLogger _EventLogger;
        /// <summary>
        /// When true, PowerShell function scripts also have each of their functions imported as
        /// separate ScriptFunction entities.
        /// </summary>
        bool _addScriptFunctions;

        public DirWalker(string rootdir, EntityContext ctx, TagHelper taghlp, ServiceEventLogger eventLogger, bool addScriptFunctions = false)
        {
            _DataRoot = new DirectoryInfo(rootdir);
            _Ctx = ctx;
            _TagHlp = taghlp;
            _EventLogger = eventLogger;
            _addScriptFunctions = addScriptFunctions;
        }

        /// <summary>
        /// Returns the Stats filled in during the whole recursive walk.
        /// </summary>
        public Stats Walk()
        {
            var root = ScriptFolder.CreateRoot(_DataRoot.FullName);

            var stats = new Stats();
            _WalkDirectoryTree(stats, root);
            return stats;
        }

        /// <summary>
        /// Handles the files of this folder first and then recurses into its subfolders, so parents
        /// are processed before their children.
        /// </summary>
        void _WalkDirectoryTree(Stats stats, ScriptFolder folder)
        {
            string thisfolder = folder.Folder;

            DirectoryInfo dir = new DirectoryInfo(thisfolder);
            IEnumerable<FileInfo> files = null;
            try
            {
                // Matching ignores case, so "X.PS1" is found. AttributesToSkip = 0 stops
                // enumeration from dropping hidden or system files, which are filtered below with
                // a warning instead. IgnoreInaccessible = false makes access errors throw into the
                // catch blocks.
                var anyCase = new EnumerationOptions { MatchCasing = MatchCasing.CaseInsensitive, IgnoreInaccessible = false, AttributesToSkip = 0 };
                // GetFiles returns arrays, so both searches run here inside the try. Concat only
                // joins the two results.
                files = dir.GetFiles("*.ps1", anyCase).Concat(dir.GetFiles("*.vbs", anyCase));
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.ASR.WarnFormat(ex, "Restricted access to '{0}'", thisfolder);
                _EventLogger?.WScriptParsing(thisfolder, ex.GetInnerExceptionsString());
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.ASR.WarnFormat(ex, "'{0}' not found", thisfolder);
                _EventLogger?.WScriptParsing(thisfolder, ex.GetInnerExceptionsString());
            }
            // files stays null when enumeration failed, but subdirectories are still tried below.
            if (files != null)
            {
                foreach (FileInfo file in files)
                {
                    try
                    {
                        var fa = file.Attributes;
                        if ((fa & FileAttributes.Directory) == FileAttributes.Directory
                            || (fa & FileAttributes.Hidden) == FileAttributes.Hidden
                            || (fa & FileAttributes.System) == FileAttributes.System)
                        {
                            Log.ASR.WarnFormat("Ignoring hidden/system script file in ScriptLibrary: {0} ({1})", file.FullName, fa.ToString());
                            continue;
                        }
                        _ParseScript(stats, folder, file);
                    }
                    catch (Exception ex)//Any Error: log it and go on with the next file
                    {
                        if (_EventLogger != null)
                        {
                            var m = string.Format("Error occured on parsing script file '{0}'.", file.FullName);
                            _EventLogger.EError(ex, m);
                            Log.ASR.ErrorFormat(ex, m);
                        }
                    }
                } //foreach files
            }
            // Starts empty, so if listing fails, the recursion stops at this branch.
            DirectoryInfo[] subdirs = Array.Empty<DirectoryInfo>();
            try
            {
                subdirs = dir.GetDirectories();
            }
            catch (UnauthorizedAccessException ex)
            {
                Log.ASR.WarnFormat(ex, "Restricted access to '{0}'", thisfolder);
            }
            catch (DirectoryNotFoundException ex)
            {
                Log.ASR.WarnFormat(ex, "'{0}' not found", thisfolder);
            }
            foreach (DirectoryInfo d in subdirs)
            {
                var da = d.Attributes;
                // Skips entries that are not directories, as well as hidden, offline, system or
                // temporary folders, together with their whole subtree.
                if ((da & FileAttributes.Directory) == 0
                    || (da & FileAttributes.Hidden) == FileAttributes.Hidden
                    || (da & FileAttributes.Offline) == FileAttributes.Offline
                    || (da & FileAttributes.System) == FileAttributes.System
                    || (da & FileAttributes.Temporary) == FileAttributes.Temporary)
                {
                    Log.ASR.WarnFormat("Ignoring hidden/system folder in ScriptLibrary: {0} ({1})", d.FullName, da.ToString());
                    continue;
                }
                ScriptFolder t = folder.CreateChild(d.Name);
                _WalkDirectoryTree(stats, t);
            }
        }

        /// <summary>
        /// GrantScript returns the stored script for the file or creates one, and isNew tells
        /// which. Only new scripts get tags: proxy tags first, and if none are applied, tags
        /// derived from the file name and the folder hierarchy.
        /// </summary>
        private PSScript _ParseScript(Stats stats, ScriptFolder folder, FileInfo fi)
        {
            bool isNew;
            var script = ScriptRefHelper.GrantScript(_Ctx, fi, folder, stats, out isNew);
            if (isNew && !ScriptRefHelper.SetTagsFromProxy(script))
            {
                var taglist = _TagHlp.GrantTagItems(folder.Hierarchy);
                ScriptRefHelper.SetTagsFromName(script, fi.Name, taglist);
            }
            script.RT_LastEdited = fi.LastWriteTimeUtc;
            // Parameters requested through this handler count as used. GetWhatsLeft later returns
            // the script's other parameters.
            var paramset = new ParamHandler(script);
            if (script.Type == ScriptType.PowerShell)
            {
                var psparser = new PSScriptParser();
                // The two parsers read the same file. The simple parser's results have their types
                // rewritten by _ProcessTypeParams and are merged into the PowerShell parser's
                // result, which then drives every update below.
                var simpleParser = new ScriptParser(ScriptRefHelper.STR_TAG, ScriptRefHelper.STR_PARAM, ScriptRefHelper.STR_TYPE, ScriptRefHelper.STR_DESC, ScriptRefHelper.MAX_LINES);
                try 
                {
                    var simple = simpleParser.AnalyzeScriptFile(fi.FullName);
                    var alternative_result = psparser.AnalyzeScriptFile(fi.FullName);
                    if (simple != null)
                    {
                        _ProcessTypeParams(simple, fi.FullName);
                        alternative_result.Merge(simple);
                    }

                    var psAnalyzerResult = alternative_result;
                    ScriptRefHelper.SetDescriptionFields(script, psAnalyzerResult);
                    script.SetStrCollProp(ScriptRef.SchemaProperties.LIST_OutputTypes, psAnalyzerResult.OutputTypes, ",");
                    script.CompileToParameterSetString(ScriptRef.SchemaProperties.LIST_ParameterSets, psAnalyzerResult.ParameterSets);
                    if (!string.IsNullOrEmpty(psAnalyzerResult.DefaultParameterSet))
                        script.DefaultParamSet = psAnalyzerResult.DefaultParameterSet;
                    // The error message is cleared only when analysis got this far. The catch
                    // block sets it otherwise.
                    script.RT_ErrorMsg = "";
                    if (_addScriptFunctions && psAnalyzerResult.IsFunctionScript)
                    {
                        // taglist1 is the script's tags without LIB. taglist2 adds LIB back, so
                        // the script carries it once, while its functions inherit the parent's
                        // tags without LIB.
                        var taglist1 = script.IDLIST_Tags.RemoveTag(WellKnownIDs.ID_TAG_LIB, _Ctx);
                        var taglist2 = taglist1.AddTag(WellKnownIDs.ID_TAG_LIB, _Ctx);
                        script.IDLIST_Tags = IDList.ToSerializedIDs(taglist2, true);
                        _ParseScriptFunctions(stats, script, psparser, taglist1);
                    }
                    foreach (var item in psAnalyzerResult.Parameters.Values)
                    {
                        _GrantParam(_Ctx, script, item, paramset, stats);
                    }
                }
                catch (Exception ex)
                {
                    script.RT_ErrorMsg = ex.GetInnerExceptionsString();
                    _EventLogger?.WScriptParsing(script.FQScriptName, script.RT_ErrorMsg);
                    Log.ASR.ErrorFormat(ex, "Error parsing script '{0}'", script.GUID);
                }
            }
            else if (script.Type == ScriptType.VBScript)
            {
                // VBScript files are not parsed. Each one gets a single fixed "Arguments"
                // parameter at order 0.
                var item = new ScriptParser.AnalyzedParameter("", "", -1, "")
                {
                    Description = "VBScript argument list",
                    Order = 0,
                    ParameterName = "Arguments",
                };
                _GrantParam(_Ctx, script, item, paramset, stats);
            }
            // Runs for both script types and after a failed parse. Any stored parameter not
            // requested above is removed.
            var unused = paramset.GetWhatsLeft();
            if (unused.Count > 0)
            {
                _DeleteUnusedParameters(stats, unused, script.FQScriptName);
            }
            return script;
        }

        /// <summary>
        /// Adds the count to RemovedParamNum, logs the names, then unlinks the parameters before
        /// deleting the entities.
        /// </summary>
        private void _DeleteUnusedParameters(Stats stats, List<ScriptParameter> unused, string scriptname)
        {
            stats.RemovedParamNum += unused.Count;
            var names = unused.Select(p => p.ToStringD());
            Log.ASR.WarnFormat("Script '{0}': Unlinking and deleting {1} unused parameters {2}", scriptname, unused.Count, string.Join(",", names));
            ScriptRefHelper.UnlinkScriptParameters(unused);
            _Ctx.DeleteEntities(unused);
        }

        /// <summary>
        /// old_friends starts as every function currently attached to the parent. Each function
        /// still found in the file is granted, tagged if new, and taken off that list. The ones
        /// that remain are treated as missing from the file.
        /// </summary>
        private void _ParseScriptFunctions(Stats stats, PSScript parent, PSScriptParser parser, IEnumerable<TagItem> parentTagsNoLIB)
        {
            var old_friends = parent.GetScriptFunctions().ToList();
            var functions_parseresult = parser.AnalyzeFunctionScript(parent.FilePath);
            foreach (var result in functions_parseresult)
            {
                bool isNew;
                var fx = ScriptRefHelper.GrantScriptFunction(_Ctx, result, parent, stats, out isNew);
                if (isNew)
                {
                    if (!ScriptRefHelper.SetTagsFromProxy(fx))
                    {
                        ScriptRefHelper.SetTagsFromName(fx, result.Name, parentTagsNoLIB);
                    }
                }
                else if (old_friends.Contains(fx))
                { old_friends.Remove(fx); } // don't unlink this, again below

                var paramhdl = new ParamHandler(fx);
                foreach (var item in result.Parameters.Values)
                {
                    _GrantParam(_Ctx, fx, item, paramhdl, stats);
                }
                var unused = paramhdl.GetWhatsLeft();
                if (unused.Count > 0)
                {
                    _DeleteUnusedParameters(stats, unused, fx.FQScriptName);
                }
            }

            // A missing function is unlinked only when it has a script proxy. Those without one
            // are left in place.
            foreach (var old_friend in old_friends)
            {
                var proxy = old_friend.MyScriptProxy;
                if (proxy != null)
                {
                    Log.ASR.WarnFormat("{0} missing: {1} ({2})", old_friend, old_friend.FQScriptName, old_friend.FilePath);
                    ScriptRefHelper.UnlinkScript(old_friend, proxy);
                }
            }

        }

        /// <summary>
        /// Gets or creates the parameter whose GUID combines the script GUID and the name without
        /// "$". For example, "$Path" in a PowerShell script gives Name "Path" and DisplayName
        /// "$Path". A new parameter increments NewFParamNum for functions and NewSParamNum
        /// otherwise, and it is published only after FillParam has filled it.
        /// </summary>
        private static ScriptParameter _GrantParam(EntityContext tgtCtx, ScriptRef script, ScriptParser.AnalyzedParameter item, ParamHandler parms, Stats stats)
        {
            string parm_name = item.ParameterName;
            if (script.Type == ScriptType.PowerShell && parm_name.StartsWith("$", StringComparison.Ordinal))
            {
                parm_name = parm_name.Substring(1); //make sure never to set parm_name to "" -> this would import type details in the 'winning' script using types OR give the parameter an undefined type which is the default type otherwise.
            }
            string guid = ScriptFolder.CombineParamGUID(script.GUID, parm_name);

            bool isNew = false;
            var parm = parms.GetScriptParameter(tgtCtx, guid, out isNew);
            if (isNew)
            {
                if (script is ScriptFunction)
                    ++stats.NewFParamNum;
                else
                    ++stats.NewSParamNum;
            }

            string displayname = script.Type == ScriptType.PowerShell ? "$" + parm_name : parm_name; //is not a member of parser.analyzedParameters but of pswParam
            parm.Name = parm_name;
            parm.DisplayName = displayname; //always the first!
            // FillParam returning true is counted as a new proxy.
            if (ScriptRefHelper.FillParam(tgtCtx, parm, item))
            {
                ++stats.NewProxyNum;
            }
            if (isNew)
            {
                parm.Publish();
            }
            return parm;
        }

        /// <summary>
        /// Rewrites special types in the simple parser's result to plain string. A choice type with
        /// a non-empty TypeParam moves that value into ChoiceName. A validate-set type splits its
        /// TypeParam on commas, so "a,b" becomes the set a and b. Returns only the number of choice
        /// items converted.
        /// </summary>
        private int _ProcessTypeParams(ScriptParser.ParseResult asrParas, string scriptfile)
        {
            int count = 0;
            foreach (var key in asrParas.Parameters.Keys)
            {
                var item = asrParas.Parameters[key];
                if (item.Type.Equals(ScriptRefHelper.STR_CHOICE, StringComparison.OrdinalIgnoreCase))
                {
                    var choicename = item.TypeParam;
                    if (!string.IsNullOrEmpty(choicename))
                    {
                        item.Type = ScriptRefHelper.STR_STRING;
                        item.ChoiceName = choicename;
                        count++;
                    }
                }
                else if (item.Type.Equals(ScriptRefHelper.STR_VALIDATESET, StringComparison.OrdinalIgnoreCase))
                {
                    var typeparam = item.TypeParam;
                    item.SetValidateSet(typeparam.StringToColl(','));
                    item.Type = ScriptRefHelper.STR_STRING;
                }
            }
            return count;
        }
    }
}
