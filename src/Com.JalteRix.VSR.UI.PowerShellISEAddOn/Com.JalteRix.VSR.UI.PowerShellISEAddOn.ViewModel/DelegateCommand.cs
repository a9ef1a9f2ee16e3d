/*
 * Adapts two delegates to WPF's ICommand and casts the untyped command parameter to T before each
 * call. Without a canExecute delegate the command is always executable. CanExecuteChanged fires
 * only when RaiseCanExecuteChanged is called.
 */
using System;
using System.Windows.Input;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    /// <summary>
    /// A command that calls the view model: execute and can-execute delegates of the command parameter.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The cast throws when the parameter is not a T, and a null parameter passes only when
            // T is a reference or nullable type.
            return _canExecute == null || _canExecute((T)parameter);
        }

        public void Execute(object parameter)
        {
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
