/*
 * Tallies what a script library update added or removed along with an error text, and builds
 * identifiers for a tree of script folders. A root ScriptFolder starts with an empty GUID and
 * Spec. Each CreateChild call extends the parent's path, its dot-joined lowercase GUID, its
 * backslash-joined Spec and a copy of its name hierarchy. Parameter identifiers are formed from a
 * script GUID with CombineParamGUID.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Com.JalteRix.VSR.BE.Backend.ScriptLibrary
{
    public class Stats
    {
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

        public Stats()
        {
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

        /// <summary>
        /// Only a non-empty Error counts. The constructor sets Error to an empty string, so a fresh
        /// Stats is not in error.
        /// </summary>
        public bool IsError()
        {
            return !string.IsNullOrEmpty(Error);
        }

        public int NewParamNum
        {
            get { return NewSParamNum + NewCParamNum + NewFParamNum; }
        }

        public int NewScriptNum
        {
            get { return NewPSScriptNum + NewCmdletNum + NewFunctionNum; }
        }

        /// <summary>
        /// Proxies and removed parameters count here even though neither sum above includes them,
        /// so one removed parameter alone makes this true.
        /// </summary>
        public bool IsNew()
        {
            return (NewScriptNum + NewParamNum + NewProxyNum + RemovedParamNum) > 0;
        }
    }

    class ScriptFolder
    {
        private List<string> _Hierarchy;
        public string GUID { get; private set; }

        public string Spec { get; private set; }

        public string Folder { get; private set; }

        /// <summary>
        /// The parent list is copied, so adding a name to a child's hierarchy never changes its
        /// parent's list.
        /// </summary>
        private ScriptFolder(string folder, List<string> parentlist = null)
        {
            Folder = folder;
            GUID = string.Empty;
            Spec = string.Empty;
            if (parentlist == null)
            {
                _Hierarchy = new List<string>();
            }
            else
            {
                _Hierarchy = new List<string>(parentlist);
            }
        }

        public static ScriptFolder CreateRoot(string rootFolder = "")
        {
            return new ScriptFolder(rootFolder);
        }

        /// <summary>
        /// The initializer expressions run on the parent, so the child's GUID and Spec extend the
        /// parent's values, and the new name is added to the copied list. Example: under the root,
        /// child Net gets GUID net, Spec Net and Hierarchy [Net]; its child Tools gets net.tools,
        /// Net\Tools and [Net, Tools].
        /// </summary>
        public ScriptFolder CreateChild(string subfolder)
        {
            return new ScriptFolder(Path.Combine(Folder, subfolder), _Hierarchy)
            {
                GUID = GetScriptGUID(subfolder),
                Spec = GetScriptSpec(subfolder),
                _Hierarchy = { subfolder },
            };
        }

        public string GetScriptSpec(string childname)
        {
            if (string.IsNullOrEmpty(Spec))
            {
                return childname;
            }
            return string.Join("\\", new string[] { Spec, childname });
        }

        /// <summary>
        /// Only the new name is lowercased, and the parent GUID is used as stored. When the parent
        /// GUID is empty, as at the root, the lowercased name alone is returned.
        /// </summary>
        public string GetScriptGUID(string scriptname)
        {
            var childGUID = _ToGUIDString(scriptname);
            if (string.IsNullOrEmpty(GUID))
            {
                return childGUID;
            }
            return _CombineGUIDs(GUID, childGUID);
        }

        public string[] Hierarchy
        {
            get
            {
                // Give out a copy.  Users don't have direct access to 
                // our detailed list, nor do they have to worry about its maintenance
                return _Hierarchy.ToArray();
            }
        }

        private static string _ToGUIDString(string name)
        {
            return name.ToLowerInvariant();
        }
        private static string _CombineGUIDs(string parentGUID, string partGUID)
        {
            return string.Join(".", new string[] { parentGUID, partGUID });
        }
        /// <summary>
        /// For script GUID net.tools and parameter Path, this gives net.tools#path.
        /// </summary>
        public static string CombineParamGUID(string scriptGUID, string paraName)
        {
            return scriptGUID + "#" + _ToGUIDString(paraName);
        }
        /// <summary>
        /// Unlike GetScriptGUID, this lowercases both parts, so Net and Tools give net.tools.
        /// </summary>
        public static string CombineToGUID(string subFolder, string part)
        {
            return _CombineGUIDs(_ToGUIDString(subFolder), _ToGUIDString(part));
        }
    }
}
