using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel;
using Microsoft.PowerShell.Host.ISE;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.View
{
    /// <summary>
    /// The add-on tool that the PowerShell ISE shows: the library's scripts of PSScriptDataProvider, and the answers to its
    /// signals: a viewed or checked-out script opens in an ISE file, a check-in asks for its comment, an upload for the
    /// new script's name, tags and team.
    /// </summary>
    public partial class ScriptRunnerAddOn : UserControl, IAddOnToolHostObject
    {
        private readonly PSScriptDataProvider _provider;

        public ScriptRunnerAddOn()
        {
            InitializeComponent();
            DataContext = _provider = new PSScriptDataProvider();
            _provider.PropertyChanged += OnProviderChanged;
        }

        public ObjectModelRoot HostObject { get; set; }

        /// <summary>
        /// The provider reports actions as property names made of a prefix plus a script ID, e.g.
        /// "Checkout42" is Checkout for ID 42. TryParse rejects names whose suffix is not a number.
        /// These events come from worker threads, so the handling is marshalled onto the UI thread.
        /// </summary>
        private void OnProviderChanged(object sender, PropertyChangedEventArgs e)
        {
            foreach (var signal in new[] { PSScriptDataProvider.PropertyView, PSScriptDataProvider.PropertyCheckout, PSScriptDataProvider.PropertyCheckin,
                                           PSScriptDataProvider.PropertySubmit, PSScriptDataProvider.PropertyUnlock })
            {
                long id;
                if (e.PropertyName.StartsWith(signal) && long.TryParse(e.PropertyName.Substring(signal.Length), out id))
                    Dispatcher.Invoke(() => OnSignal(signal, id));
            }
        }

        private void OnSignal(string signal, long id)
        {
            var script = _provider.PSScripts.FirstOrDefault(s => s.ID == id);
            if (script == null || HostObject == null)
                return;
            // GetFileName drops any directory part of DisplayName, so the file always lands in
            // ScriptDir. A script always maps to the same file name, and later writes overwrite
            // it.
            string path = Path.Combine(PSScriptDataProvider.ScriptDir, Path.GetFileName(script.DisplayName));
            if (signal == PSScriptDataProvider.PropertyCheckin)
            {
                var vm = new CheckinViewModel();
                // The comment is read only after the dialog returns true. The bytes sent are the
                // UTF-8 encoding of the editor text, not the file on disk.
                if (new CheckinDialog(vm, Resources) { Owner = Window.GetWindow(this) }.ShowDialog() == true)
                    _provider.Checkin(id, Encoding.UTF8.GetBytes(HostObject.CurrentPowerShellTab.Files.Add(path).Editor.Text), vm.Comment);
                return;
            }
            // View, Checkout, Submit, Unlock: the file shows the script as the service has it now
            var content = _provider.PSContentVMs.FirstOrDefault(c => c.ID == id);
            if (content == null || content.Data == null)
                return;
            // The service's bytes are written to disk, and the editor text is decoded as UTF-8.
            // This is the same encoding that Checkin and upload use when sending.
            File.WriteAllBytes(path, content.Data);
            HostObject.CurrentPowerShellTab.Files.Add(path).Editor.Text = Encoding.UTF8.GetString(content.Data);
        }

        private void OnUpload(object sender, RoutedEventArgs e)
        {
            // If there is no host object or no selected file, nothing is uploaded.
            var file = HostObject?.CurrentPowerShellTab.Files.SelectedFile;
            if (file == null)
                return;
            var vm = new UploadViewModel(_provider, file.DisplayName, Encoding.UTF8.GetBytes(file.Editor.Text));
            new UploadDialog(vm, Resources) { Owner = Window.GetWindow(this) }.ShowDialog();
        }
    }
}
