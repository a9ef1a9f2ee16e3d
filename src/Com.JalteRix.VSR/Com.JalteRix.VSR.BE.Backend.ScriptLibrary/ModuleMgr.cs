/*
 * Imports the functions of one module from a source entity context into the target context and
 * returns how many new entries were created. LoadModuleFunctionsRaw builds a one-level
 * ScriptFolder for the module and passes each ScriptRef of the source context to _ImportFunction,
 * sharing one Stats object. _ImportFunction builds the imported entry, takes its tags from a
 * matching proxy or else from the module hierarchy and function name, and then imports the
 * function's parameters. The Stats counters decide whether a load event is logged and supply the
 * returned count.
 */
using System;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary {
  public class ModuleMgr {
    private EntityContext           _TargetCtx;
    private TagHelper               _Taghlp;
    private ServiceEventLogger      _eventLogger;

    public ModuleMgr(EntityContext ctx, TagHelper taghelper, ServiceEventLogger eventLogger) {
      _TargetCtx = ctx;
      _Taghlp = taghelper;
      _eventLogger = eventLogger;
    }

    public int LoadModuleFunctionsRaw(string modulename, EntityContext srcCtx) {
      // The root has an empty Spec and GUID, so the child takes the module name as its Spec and
      // its lower-case form as its GUID; "MyMod" gives Spec "MyMod", GUID "mymod" and Hierarchy
      // ["MyMod"].
      ScriptFolder module = ScriptFolder.CreateRoot("").CreateChild(modulename);
      Stats stats = new Stats();
      stats.NewModuleNum++;

      using (RuntimeLogger runtimelogger = new RuntimeLogger(Log.ASR, String.Format("Loading module: {0}", modulename), true))
        try {
          // ToList materialises the source entities before any import starts.
          foreach(ScriptRef func in srcCtx.GetEntities<ScriptRef>().ToList())
            _ImportFunction(module, func, stats);

          // NewModuleNum is left out of this sum, so a module that adds no scripts, parameters or
          // proxies logs no event.
          if (stats.NewScriptNum + stats.NewParamNum + stats.NewProxyNum > 0 && _eventLogger != null)
            _eventLogger.IModuleLoad(modulename, stats.NewScriptNum, stats.NewParamNum, stats.NewProxyNum, runtimelogger.Elapsed);

        } catch (Exception ex) {
          Log.ASR.ErrorFormat(ex, "Error importing module - ignored: {0}", modulename);
          if (_eventLogger != null)
            _eventLogger.WModuleParsing(modulename, "Exception", ex);

          // -1 tells failure apart from a module that added zero scripts; imports done before the
          // exception are not undone here.
          return -1;
        }

      return stats.NewScriptNum;
    }

    private void _ImportFunction(ScriptFolder module, ScriptRef func, Stats stats) {
      ScriptRef       imp; 

      imp = ScriptRefHelper.FromRawModuleFunction(_TargetCtx, func, module.Spec, stats);

      //
      // Setting the ScriptProxy.MyScriptTag reference if a ScriptProxy is matched based
      // on ScriptRef.GUID - then done.
      //
      if (!ScriptRefHelper.SetTagsFromProxy(imp)) {
        //
        // No proxy matched: the tags are taken from the module hierarchy and the function name.
        //
        var p = _Taghlp.GrantTagItems(module.Hierarchy).ToList();
        ScriptRefHelper.SetTagsFromName(imp, func.DisplayName, p);
      }

      // The imported entry's error message is cleared on each import.
      imp.RT_ErrorMsg = "";

      // Parameters are read from the source function, and each one is imported against the new
      // entry imp.
      foreach(ScriptParameter param in func.MyScriptParameters)
        ScriptRefHelper.FromRawParam(_TargetCtx, imp, param, stats);
    }
  }
}
