using System;
using System.ComponentModel;
using System.Linq.Expressions;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    /// <summary>
    /// Base of the add-on's view models: property change notification, by name or by property expression.
    /// </summary>
    public abstract class BaseViewModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string propertyName)
        {
            // Handlers run on the thread that raises the event. If there are no handlers, nothing
            // is raised.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The body must be a plain member access such as () =&gt; IsLoading; any other body fails
        /// the cast with InvalidCastException. Taking the name from the member keeps it in step
        /// with renames.
        /// </summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            RaisePropertyChanged(((MemberExpression)property.Body).Member.Name);
        }
    }
}
