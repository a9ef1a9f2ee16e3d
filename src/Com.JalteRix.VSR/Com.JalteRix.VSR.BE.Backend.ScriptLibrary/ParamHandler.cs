/*
 * Hands out a script's parameters by GUID while the script is being re-imported. _PRE starts with
 * the script's existing parameters and _REF with none. Each request is served from _REF first,
 * then by moving a match from _PRE to _REF, or else by creating a new parameter. Whatever stays in
 * _PRE was never requested.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary {
  public class ParamHandler {
    private ScriptRef                       _script;
    private List<ScriptParameter>           _PRE; 
    private List<ScriptParameter>           _REF; 

    public ParamHandler(ScriptRef script) {
      _script = script;
      _PRE = script.MyScriptParameters.ToList();
      _REF = new List<ScriptParameter>();
    }

    public ScriptParameter GetScriptParameter(EntityContext ctx, string GUID, out bool isNew) {
      isNew = false;
      ScriptParameter p;

      // GUIDs compare ignoring case, and a repeated request returns the same object with isNew
      // left false.
      p = _REF.Where(el => el.GUID.Equals(GUID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
      if (p != null)
        return p;

      p = _PRE.Where(el => el.GUID.Equals(GUID, StringComparison.OrdinalIgnoreCase)).FirstOrDefault();
      if (p != null) 
        _PRE.Remove(p);
      else {
        // The new parameter is tied to _script and also goes into _REF, so a later request with
        // the same GUID finds it.
        p = ctx.CreatePrivateEntity<ScriptParameter>();
        p.SetMyScriptSpec(_script);
        p.GUID = GUID;
        isNew = true;
      } 
      _REF.Add(p);

      return p;
    }

    /// <summary>
    /// The live list is returned, not a copy.
    /// </summary>
    public List<ScriptParameter> GetWhatsLeft() { return _PRE; }
 }
}
