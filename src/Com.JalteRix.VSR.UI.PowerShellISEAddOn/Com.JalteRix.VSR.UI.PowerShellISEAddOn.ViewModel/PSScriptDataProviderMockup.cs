/*
 * Builds a demo script provider that fills PSScripts with fifty generated scripts and then wires
 * up the view commands. The constructor passes true to the base constructor, generates every
 * script, wraps each one in a PSScriptWrapper for CurrentUser, and only then calls InitAsync.
 * InitAsync creates the four DelegateCommand properties, pairing the handlers with CanCheckin,
 * CanCheckout, CanUnlock and CanView. The three editing commands share OnClicked, and ViewCommand
 * uses OnClickedView.
 */
using Com.JalteRix.VSR.UI.ClientModel;
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    public class PSScriptDataProviderMockup : PSScriptDataProvider
    {
        #region constructor

        public PSScriptDataProviderMockup()
            : base(true)
        {
            var rnd = new Random();
            for (int i = 1; i <= 50; i++)
            {
                // For i = 7, this yields DisplayName "My_DisplayName_007.ps1", FQScriptName
                // "DEMO\My_DisplayName_007.ps1" and GUID "demo.my_displayname_007.ps1".
                var myScript = new PSScript
                {
                    Type = ScriptType.PSScript,
                    MyScriptProxy_ID = i,
                    DisplayName = $"My_DisplayName_{i:000}.ps1",
                    Category = "demo",
                };
                myScript.FQScriptName = String.Format("{0}\\{1}", myScript.Category.ToUpperInvariant(), myScript.DisplayName);
                myScript.FilePath = String.Format(@"C:\ProgramData\JalteRix\ScriptMgr\{0}\{1}", myScript.Category.ToUpperInvariant(), myScript.DisplayName);
                myScript.Comment = $"This is a comment for script {myScript.DisplayName}, located in '{myScript.FilePath}'.";
                myScript.GUID = $"{myScript.Category.ToLowerInvariant()}.{myScript.DisplayName.ToLowerInvariant()}";
                // Every fifth script (10 of the 50) carries only the category tag, and the rest
                // also get DEV_TAG.
                if (i % 5 == 0)
                    myScript.RT_LIST_TagNames = myScript.Category.ToUpperInvariant();
                else
                    myScript.RT_LIST_TagNames = $"{myScript.Category.ToUpperInvariant()}, {DEV_TAG}";
                // The offset is 0 to 89,999,999 seconds, so edit times fall up to about 1041 days
                // before LastChanged.
                myScript.RT_LastEdited = myScript.LastChanged.Subtract(TimeSpan.FromSeconds((double)rnd.Next(90000000)));
                PSScripts.Add(new PSScriptWrapper(myScript, CurrentUser, "", TileColors.Blue));
            }

            InitAsync();
        }

        public DelegateCommand<object> CheckoutCommand { get; protected set; }
        public DelegateCommand<object> CheckinCommand { get; protected set; }
        public DelegateCommand<object> UnlockCommand { get; protected set; }
        public DelegateCommand<object> ViewCommand { get; protected set; }

        void OnClickedView(object obj)
        {
        }

        void OnClicked(object obj)
        {
        }
        #endregion // constructor

        async Task<bool> InitAsync(Action<String> callback = null)
        {
            // The commands are assigned here, not in the constructor, so they only exist once
            // InitAsync has run.
            CheckinCommand = new DelegateCommand<object>(OnClicked, CanCheckin);
            CheckoutCommand = new DelegateCommand<object>(OnClicked, CanCheckout);
            UnlockCommand = new DelegateCommand<object>(OnClicked, CanUnlock);
            ViewCommand = new DelegateCommand<object>(OnClickedView, CanView);

            var _dummy = await new Task<bool>(() => { return true; });
            return _dummy;
        }
    }
}
