/*
 * Check-in window bound to a CheckinViewModel. It closes with a true dialog result when the view
 * model raises CheckinClicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.View
{
    /// <summary>
    /// Interaction logic for CheckinDialog.xaml
    /// </summary>
    public partial class CheckinDialog : Window
    {
        public CheckinDialog(CheckinViewModel vm, ResourceDictionary resources)
        {
            // Any setup exception is swallowed, so the window can still appear without resources,
            // data context or handler.
            try
            {
                InitializeComponent();
                this.Resources.MergedDictionaries.Add(resources);
                this.DataContext = vm;
                vm.CheckinClicked += CheckinClicked;
            }
            catch (Exception)
            {
            }
        }

        private void CheckinClicked(object sender, EventArgs e)
        {
            // Setting DialogResult closes a window shown with ShowDialog and makes that call
            // return true.
            DialogResult = true;
        }
    }
}
