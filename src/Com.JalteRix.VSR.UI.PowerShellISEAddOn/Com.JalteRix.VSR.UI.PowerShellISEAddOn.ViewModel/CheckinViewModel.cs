using System;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    /// <summary>
    /// The check-in dialog: the comment, and the command that closes the dialog with it.
    /// </summary>
    public class CheckinViewModel : BaseViewModel
    {
        public CheckinViewModel()
        {
            // The command only raises CheckinClicked, and the subscriber closes the dialog. The
            // command parameter is ignored.
            CheckinCommand = new DelegateCommand<object>(obj => CheckinClicked?.Invoke(this, EventArgs.Empty));
        }

        /// <summary>
        /// This property raises no change notification. It is read after the dialog has closed.
        /// </summary>
        public string Comment { get; set; }

        public DelegateCommand<object> CheckinCommand { get; private set; }

        public event EventHandler CheckinClicked;
    }
}
