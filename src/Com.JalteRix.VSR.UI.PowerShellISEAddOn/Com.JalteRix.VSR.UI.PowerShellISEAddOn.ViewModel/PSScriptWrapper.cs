/*
 * Presents one PSScript to the list, passing its fields through and deriving an EditState from its
 * tags, lock flag and lock owner. State has no setter and is computed on every read. For that
 * reason the RT_Locked setter writes through to the script and raises change notices for both
 * RT_Locked and State.
 */
using System;
using System.Linq;
using Com.JalteRix.VSR.UI.ClientModel;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    /// <summary>
    /// One script of the list: the PSScript, its owning team, and what the current user may do with it
    /// (the service lets only scripts tagged _DEV_ be edited).
    /// </summary>
    public class PSScriptWrapper : BaseViewModel
    {
        private readonly string _currentUser;

        public PSScriptWrapper(PSScript script, string currentUser, string teamDisplayName, TileColors teamColor)
        {
            Script = script;
            _currentUser = currentUser;
            TeamDisplayName = teamDisplayName;
        }

        public PSScript Script { get; private set; }
        public string TeamDisplayName { get; private set; }

        public long ID { get { return Script.ID; } }
        public string DisplayName { get { return Script.DisplayName; } }
        public string RT_LIST_TagNames { get { return Script.RT_LIST_TagNames ?? ""; } }
        public string RT_LockOwner { get { return Script.RT_LockOwner; } }

        public bool RT_Locked
        {
            get { return Script.RT_Locked; }
            set
            {
                Script.RT_Locked = value;
                RaisePropertyChanged(() => RT_Locked);
                RaisePropertyChanged(() => State);
            }
        }

        public EditState State
        {
            get
            {
                // Tags are split on commas, trimmed and compared ignoring case, so "Prod, "
                // followed by DEV_TAG in lower case still matches. A null tag list reads as "" and
                // yields None.
                if (!RT_LIST_TagNames.Split(',').Any(t => t.Trim().Equals(PSScriptDataProvider.DEV_TAG, StringComparison.OrdinalIgnoreCase)))
                    return EditState.None;
                if (!RT_Locked)
                    return EditState.Editable;
                // A locked dev script counts as checked out only when its lock owner equals the
                // current user, ignoring case. A null owner gives IsLocked unless the current user
                // is null too.
                return string.Equals(RT_LockOwner, _currentUser, StringComparison.OrdinalIgnoreCase) ? EditState.IsCheckedout : EditState.IsLocked;
            }
        }
    }
}
