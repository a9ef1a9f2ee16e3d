// Stand-in of the PowerShell ISE's object model ($psISE, Microsoft.PowerShell.Host.ISE): the members that the add-on's
// host control calls. The ISE is a host program (.NET Framework, Windows) that can't be had here; these plain classes
// keep the files that the add-on opens in memory.
using System.Collections.ObjectModel;
using System.IO;

namespace Microsoft.PowerShell.Host.ISE
{
    /// <summary>A control that the ISE shows as an add-on tool; the ISE hands it its object model.</summary>
    public interface IAddOnToolHostObject
    {
        ObjectModelRoot HostObject { get; set; }
    }

    public class ObjectModelRoot
    {
        public PowerShellTab CurrentPowerShellTab { get; } = new PowerShellTab();
    }

    public class PowerShellTab
    {
        public ISEFileCollection Files { get; } = new ISEFileCollection();
    }

    public class ISEFileCollection : ObservableCollection<ISEFile>
    {
        public ISEFile SelectedFile { get; set; }

        /// <summary>Opens the file in a new editor tab (or selects the tab that has it).</summary>
        public ISEFile Add(string fullPath)
        {
            foreach (var open in this)
            {
                if (open.FullPath == fullPath)
                    return SelectedFile = open;
            }
            var file = new ISEFile(fullPath);
            Add(file);
            return SelectedFile = file;
        }
    }

    public class ISEFile
    {
        internal ISEFile(string fullPath)
        {
            FullPath = fullPath;
            Editor.Text = File.Exists(fullPath) ? File.ReadAllText(fullPath) : "";
        }

        public string FullPath { get; private set; }
        public string DisplayName { get { return Path.GetFileName(FullPath); } }
        public ISEEditor Editor { get; } = new ISEEditor();
    }

    public class ISEEditor
    {
        public string Text { get; set; }
    }
}
