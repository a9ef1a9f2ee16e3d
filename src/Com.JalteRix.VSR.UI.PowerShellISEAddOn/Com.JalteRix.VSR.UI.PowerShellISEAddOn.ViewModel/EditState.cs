/*
 * Lists the edit states; numbering starts at 1, so default(EditState) has no name.
 */
namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
   public enum EditState
   {
      None = 1,
      Editable = 2,
      IsCheckedout = 3,
      IsLocked = 4,
   }
}
