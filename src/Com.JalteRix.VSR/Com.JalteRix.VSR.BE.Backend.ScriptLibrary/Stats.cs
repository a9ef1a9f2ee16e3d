/*
 * Counters filled in during one module load or library reload, plus derived totals. New scripts
 * and parameters are counted separately for PowerShell scripts, cmdlets and functions, and the
 * totals add the three together.
 */
using System;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.VSR.Base.ModelData;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary {
  public class Stats {
    public int NewPSScriptNum { get; set; }
              
    public int NewSParamNum { get; set; }

    public int NewModuleNum { get; set; }

    public int NewCmdletNum { get; set; }
    public int NewCParamNum { get; set; }

    public int NewFunctionNum { get; set; }
    public int NewFParamNum { get; set; }

    public int NewProxyNum { get; set; }

    public int RemovedParamNum { get; set; }

    public string Error { get; set; }
    /// <summary>
    /// An error is recorded only when Error is non-empty; the constructor sets it to an empty
    /// string.
    /// </summary>
    public bool IsError() { return !String.IsNullOrEmpty(Error); }

    /// <summary>
    /// Example: 2 script parameters, 0 cmdlet parameters and 3 function parameters give 5.
    /// </summary>
    public int NewParamNum { get { return NewSParamNum + NewCParamNum + NewFParamNum; } }
    public int NewScriptNum { get { return NewPSScriptNum + NewCmdletNum + NewFunctionNum; } }

    /// <summary>
    /// NewModuleNum and Error do not count, so a run that only loaded a module reports nothing new.
    /// </summary>
    public bool IsNew() { return NewScriptNum + NewParamNum + NewProxyNum + RemovedParamNum > 0; }

    public Stats() {
      Error = "";

      NewPSScriptNum = 0;
      NewSParamNum = 0;

      NewModuleNum = 0;

      NewCmdletNum = 0;
      NewCParamNum = 0;

      NewFunctionNum = 0;
      NewFParamNum = 0;

      NewProxyNum = 0;
      RemovedParamNum = 0;
    }
  }
}
