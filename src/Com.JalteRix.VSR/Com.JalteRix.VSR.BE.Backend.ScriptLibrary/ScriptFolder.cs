/*
 * Builds the folder path, the backslash-separated Spec and the dotted lower-case GUID for nested
 * script folders. A child copies its parent's hierarchy list and appends its own name, so the
 * parent's list is left unchanged. The static helpers build GUIDs for scripts and parameters that
 * have no folder object.
 */
using System.Collections.Generic;
using System.IO;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary {
  class ScriptFolder {
    private List<string>        _Hierarchy;

    public static ScriptFolder CreateRoot(string rootFolder = "") {
      return new ScriptFolder(rootFolder);
    }

    public ScriptFolder CreateChild(string subfolder) {
      // The initializer expressions run on the parent (this), so the child's GUID and Spec extend
      // the parent's values: parent GUID "a", Spec "A" and subfolder "B" give "a.b" and "A\B". The
      // "_Hierarchy = { subfolder }" initializer calls Add on the list the constructor copied.
      return new ScriptFolder( Path.Combine(Folder, subfolder), _Hierarchy)
                 { GUID = GetScriptGUID(subfolder), Spec = GetScriptSpec(subfolder), _Hierarchy = { subfolder } };
    }

    private ScriptFolder(string folder, List<string> parentlist = null) {
      Folder = folder;
      GUID = string.Empty;
      Spec = string.Empty;
      _Hierarchy = (parentlist == null) ?
        new List<string>() : new List<string>(parentlist);
    }

    public string GetScriptSpec(string childname) { 
      // An empty Spec yields the child name alone, so the path never starts with a separator.
      return string.IsNullOrEmpty(Spec) ? 
        childname : string.Join("\\", Spec, childname); // using \ as separator ...
    }

    public string GetScriptGUID(string scriptname) {
      string lemonade = _ToGUIDString(scriptname);
      return string.IsNullOrEmpty(GUID) ?
        lemonade : _CombineGUIDs(GUID, lemonade);
    }

    /// <summary>
    /// GUID parts are lower-cased with the invariant culture, so the case of a name does not change
    /// its GUID.
    /// </summary>
    private static string _ToGUIDString(string name) { return name.ToLowerInvariant(); }

    private static string _CombineGUIDs(string parentGUID, string partGUID) {
      return string.Join(".", parentGUID, partGUID);
    }


    /// <summary>
    /// Example: "mymod.func" and "Path" give "mymod.func#path".
    /// </summary>
    public static string CombineParamGUID(string scriptGUID, string paraName) {
      return scriptGUID + "#" + _ToGUIDString(paraName);
    }

    /// <summary>
    /// Example: "Upload" and "Test.ps1" give "upload.test.ps1".
    /// </summary>
    public static string CombineToGUID(string subFolder, string part) {
      return _CombineGUIDs(_ToGUIDString(subFolder), _ToGUIDString(part));
    }

    // In all - the scriptname can be the file name of the script, 
    // or the function name.
    public string GUID { get; private set; }
    public string Spec { get; private set; }
    public string Folder { get; private set; }

    /// <summary>
    /// A new array is returned on each call, so callers cannot change _Hierarchy.
    /// </summary>
    public string[] Hierarchy { get { return _Hierarchy.ToArray(); } }
  }
}
