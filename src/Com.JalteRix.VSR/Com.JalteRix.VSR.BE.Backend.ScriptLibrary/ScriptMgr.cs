/*
 * Manages a PowerShell script library directory: it stores uploaded scripts in it, rescans it into
 * an entity context and checks how proxies match. CreateDevScript checks that the target stays
 * inside the library, creates the script entity and its proxy or owner link, and then, under
 * _lock, publishes the entity and writes the file. ReloadScriptLibrary first checks existing
 * scripts under the same lock and then walks the directory with DirWalker. MatchScriptProxies logs
 * unmatched proxies and raises an event when their count changes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary {
  public class ScriptMgr {
    /// <summary>
    /// Serialises publishing and writing in CreateDevScript with CheckScripts in
    /// ReloadScriptLibrary for this instance.
    /// </summary>
    private readonly object         _lock = new object();
    private ServiceEventLogger      _eventLogger;
    private TagHelper               _tagHelper;
    private bool                    _addScriptFunctions;

    // Fields for reporting changes in proxy status:
    private int                     _lastUnmatchedCount = 0;

    public ScriptMgr(String path, TagHelper tagHelper, ServiceEventLogger eventLogger, bool addScriptFunctions = false) {
      ScriptLibrary       = path;
      _tagHelper          = tagHelper;
      _eventLogger        = eventLogger;
      _addScriptFunctions = addScriptFunctions;
    }

    public string ScriptLibrary { get; private set; }
    public bool CheckScriptLibrary() { return Directory.Exists(ScriptLibrary); }

    public PSScript CreateDevScript(EntityContext ctx, string name, byte[] content, string subfolder, long owner) {
      string devdir = Path.Combine(ScriptLibrary, subfolder);
      string scriptpath = Path.Combine(devdir, name);
      // The folder may be the library root itself (for example an empty subfolder), but the script
      // path must lie strictly below it. A rooted subfolder or name replaces the library path in
      // Path.Combine, and ".." segments are resolved, so both are rejected unless they land inside
      // the library.
      if (!_IsInsideLibrary(devdir, true) || !_IsInsideLibrary(scriptpath, false)) {
        string msg = String.Format("Can't create new script '{0}' - path is outside the script library: {1}", name, scriptpath);
        Log.ASR.ErrorFormat(msg);
        throw new Exception(msg);
      }

      // The folder is created only after the containment check has passed.
      if (!Directory.Exists(devdir)) {
        Log.ASR.WarnFormat("Creating _UPLOAD_ scripts folder: {0}", devdir);
        Directory.CreateDirectory(devdir);
      }

      if (File.Exists(scriptpath)) {
        string msg = String.Format("Can't create new script '{0}' - file does already exist: {1}", name, scriptpath);
        Log.ASR.ErrorFormat(msg);
        throw new Exception(msg);
      }

      string scriptguid = ScriptFolder.CombineToGUID(subfolder, name);
      PSScript script = ScriptRefHelper.CreateNewPSScript(ctx, scriptpath, name, scriptguid);
      // Backslash is used as the separator, matching ScriptFolder's Spec.
      script.FQScriptName = subfolder + "\\" + script.DisplayName;
      // The owner is set directly only when ConnectProxy returns false.
      if(!ProxyHelper.ConnectProxy<ScriptProxy>(ctx, script, script.FQScriptName, script.GUID, ScriptRef.SchemaProperties.MyScriptProxy, true, false, owner))
        script.SetScriptOwner(owner, ctx);

      lock(_lock) {
        // The entity is published before the file is written; if the write fails, the entity is
        // deleted from ctx and the exception is rethrown to the caller.
        script.Publish(null, false);
        try {
          using (FileStream fstr = File.Create(scriptpath))
            fstr.Write(content, 0, content.Length);

        } catch (Exception ex) {
          Log.ASR.ErrorFormat(ex, "Error writing uploaded file stream to: {0}", scriptpath);
          ctx.DeleteEntity(script);
          throw;
        }
      }
      return script;
    }

    /// <summary>
    /// Both paths are made absolute with GetFullPath and have trailing separators trimmed; an empty
    /// path means the current directory. The root counts only when allowRoot is set. Requiring root
    /// plus a separator keeps a sibling folder out: with the root "C:\Lib", "C:\Lib2\x" is
    /// rejected. Comparison ignores case.
    /// </summary>
    private bool _IsInsideLibrary(string path, bool allowRoot) {
      char[] seps = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
      string root = Path.GetFullPath(String.IsNullOrEmpty(ScriptLibrary) ? "." : ScriptLibrary).TrimEnd(seps);
      string full = Path.GetFullPath(String.IsNullOrEmpty(path) ? "." : path).TrimEnd(seps);
      if (full.Equals(root, StringComparison.OrdinalIgnoreCase))
        return allowRoot;
      return full.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Parse all PowerShell scripts in the library directory and (re-)generate the script parameter information.
    /// </summary>
    public int ReloadScriptLibrary(EntityContext ctx) {
      int delscripts;
      using (RuntimeLogger rtl = new RuntimeLogger(Log.ASR, "ScriptLibrary: Checking existing scripts", true)) {
        lock(_lock)
          delscripts = ScriptRefHelper.CheckScripts(ctx);
        // Only a positive count of removed scripts is logged.
        if (delscripts > 0)
          Log.ASR.InfoFormat("{0} scripts removed ({1}).", delscripts, rtl.Elapsed);
      }

      using (RuntimeLogger rtl = new RuntimeLogger(Log.ASR, "ScriptLibrary: Scanning for changed scripts", true)) {
        DirWalker       dw;
        Stats           stats;

        dw = new DirWalker(ScriptLibrary, ctx, _tagHelper, _eventLogger, _addScriptFunctions);
        stats = dw.Walk();
        // The reload event fires only if the walk created or removed something, as IsNew reports.
        if (_eventLogger != null && stats.IsNew())
          _eventLogger.IScriptReload(ScriptLibrary, stats.NewPSScriptNum, stats.NewFunctionNum, stats.NewParamNum, stats.RemovedParamNum, stats.NewProxyNum, rtl.Elapsed);

        // Only newly created scripts are counted in the result; the scripts removed earlier are
        // not.
        return stats.NewScriptNum;
      }
    }

    /// <summary>
    /// Take ScriptRef.GUID and ParamRef.GUID and try to match to the PowerShell script and parameters they are
    /// supposed to represent.  Report unmatched proxies and changes in their number. 
    /// </summary>
    /// <param name="isInitial">Flag indicating that this is the initial match run: proxy status shall be updated in any case!</param>
    /// <returns>The number of unmatched proxies.</returns>
    public int MatchScriptProxies(EntityContext ctx, bool isInitial) {
      using (RuntimeLogger rtl = new RuntimeLogger(Log.ASR, "ScriptLibrary: Proxy matching", true)) {
        List<ScriptProxy>           scriptproxylist;
        List<ParamProxy>            paramproxylist;

        // The proxies these calls return are treated as the unmatched ones; isInitial is passed
        // through and does not affect the reporting below.
        scriptproxylist = ProxyHelper.SetProxiesMatchStatus<ScriptProxy>(ctx, ScriptProxy.SchemaProperties.MyScript, isInitial).ToList();
        paramproxylist  = ProxyHelper.SetProxiesMatchStatus<ParamProxy>(ctx, ParamProxy.SchemaProperties.MyScriptParameter, isInitial).ToList();

        IEnumerable<string>   failedscriptproxies, failedparamproxies;
        // Select is lazy, so each Count and Join enumerates the lists again; the lists do not
        // change after this point.
        failedscriptproxies = scriptproxylist.Select(proxy => proxy.ExtRef);
        failedparamproxies  = paramproxylist.Select(proxy => proxy.ExtRef);

        if (failedscriptproxies.Count() > 0)
          Log.ASR.WarnFormat("Proxy Health Check ({0}): {1} unmatched but referenced ScriptProxy instances (scripts missing): {2}", rtl.Elapsed, failedscriptproxies.Count(), String.Join(", ", failedscriptproxies));
        if (failedparamproxies.Count() > 0)
          Log.ASR.WarnFormat("Proxy Health Check ({0}): {1} unmatched but referenced ParamProxy instances (script parameters missing): {2}", rtl.Elapsed, failedparamproxies.Count(), String.Join(", ", failedparamproxies));

        int unmatchedcount = failedscriptproxies.Count() + failedparamproxies.Count();
        // The event fires only for a non-zero count that differs from the last reported one. With
        // the sequence 3, 0, 3, the second 3 is not reported, because 0 leaves _lastUnmatchedCount
        // at 3.
        if (unmatchedcount > 0) {
          if (unmatchedcount != _lastUnmatchedCount) {
            _lastUnmatchedCount = unmatchedcount;
            if (_eventLogger != null)
              _eventLogger.IScriptProxyStatus(failedscriptproxies, failedparamproxies, rtl.Elapsed);
          }
        }

        return unmatchedcount;
      }
    }
  }
}
