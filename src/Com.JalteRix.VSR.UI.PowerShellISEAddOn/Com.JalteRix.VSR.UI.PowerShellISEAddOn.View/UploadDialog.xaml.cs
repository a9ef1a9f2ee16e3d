/*
 * Shows a WPF upload dialog bound to an UploadViewModel, which closes with a true result when the
 * view model raises UploadSucceeded. Callers can merge an extra resource dictionary into the
 * dialog. A converter passes role assignment lists through unchanged, except that it renames the
 * entry with ID 0. The new name is read from the first open UploadDialog's resources, so one must
 * be open when bindings convert.
 */
using Com.JalteRix.VSR.UI.ClientModel;
using Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.View
{
    /// <summary>
    /// Interaction logic for UploadDialog.xaml
    /// </summary>
    public partial class UploadDialog : Window
    {
        public UploadDialog(UploadViewModel vm = null, ResourceDictionary resources = null)
        {
            InitializeComponent();

            if (resources != null)
            {
                // Merged entries become reachable through this.Resources[key], which the converter
                // uses for its lookup.
                this.Resources.MergedDictionaries.Add(resources);
            }
            this.DataContext = vm;

            if (vm != null)
            {
                vm.UploadSucceeded += OnUploadSucceeded;
            }
        }

        private void OnUploadSucceeded(object sender, System.EventArgs e)
        {
            // On a window opened with ShowDialog, this closes it and makes ShowDialog return true.
            base.DialogResult = true;
        }
    }

    // Give the null owner the name stored under the key cmbPublicOwner in the resource dictionary
    [ValueConversion(typeof(System.Collections.Generic.IEnumerable<RoleAssignment>), typeof(System.Collections.Generic.IEnumerable<RoleAssignment>))]
    public class NoOwnerConverter : System.Windows.Data.IValueConverter
    {
        static readonly string publicOwnerKey = "cmbPublicOwner";
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is System.Collections.Generic.IEnumerable<RoleAssignment>)
            {
                // Try to find existing instance with ID = 0 (represents null)
                RoleAssignment owner = (value as System.Collections.Generic.IEnumerable<RoleAssignment>).FirstOrDefault(
                    x => x.ID == 0);
                // Looks up the first UploadDialog among the application's open windows, not the
                // binding's own target.
                string ownerName = System.Windows.Application.Current.Windows
                    .OfType<UploadDialog>()
                    .FirstOrDefault()
                    .Resources[publicOwnerKey]
                    as string;
                // With no ID 0 entry, nothing changes; otherwise that entry is edited in place.
                if (owner != null)
                {
                    owner.DisplayName = ownerName;
                }
            }

            return value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }
    }
}
