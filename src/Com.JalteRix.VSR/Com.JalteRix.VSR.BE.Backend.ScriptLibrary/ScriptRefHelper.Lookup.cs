using System;
using System.Linq;

using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary
{
  public static partial class ScriptRefHelper
  {
    /// <summary>
    /// The script of type T with this GUID or, failing that, with this library name (its GUID is then taken over);
    /// null if the library holds neither.
    /// </summary>
    static T _GetScriptRef<T> ( EntityContext tgtCtx, string GUID, string FQName ) where T : ScriptRef
    {
      // The entities are loaded once into a list because they are searched twice.
      var scripts = tgtCtx.GetEntities<T>(false).ToList();
      T script = scripts.FirstOrDefault(s => GUID.Equals(s.GUID, StringComparison.OrdinalIgnoreCase));
      if (script == null)
      {
        // The name fallback keeps the existing entity when the GUID for the same name differs; the
        // entity then takes over the new GUID.
        script = scripts.FirstOrDefault(s => FQName.Equals(s.FQScriptName, StringComparison.OrdinalIgnoreCase));
        if (script != null)
        {
          Log.ASR.InfoFormat("{0} found by name {1}: GUID {2} -> {3}", script, FQName, script.GUID, GUID);
          script.GUID = GUID;
        }
      }
      return script;
    }
  }
}
