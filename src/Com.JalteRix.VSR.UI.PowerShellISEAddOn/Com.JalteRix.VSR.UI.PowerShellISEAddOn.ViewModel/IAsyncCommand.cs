using System.Threading.Tasks;
using System.Windows.Input;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
   /// <summary>
   /// Based on RelayCommand https://msdn.microsoft.com/en-us/magazine/dn630647.aspx?f=255&MSPPError=-2147217396
   /// and https://msdn.microsoft.com/de-de/library/hh848246.aspx und
   /// https://msdn.microsoft.com/de-de/library/dd678648%28v=vs.110%29.aspx
   /// </summary>
   public interface IAsyncCommand : ICommand
   {
      /// <summary>
      /// Returns a Task so callers can await the work, unlike ICommand.Execute, which returns void.
      /// </summary>
      Task ExecuteAsync(object parameter);
   }
}
