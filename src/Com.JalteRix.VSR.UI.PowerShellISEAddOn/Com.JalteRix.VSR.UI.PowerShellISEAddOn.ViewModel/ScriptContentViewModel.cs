/*
 * Holds a script's byte content under its ID, and compares these view models by ID alone.
 */
using System.Collections.Generic;

namespace Com.JalteRix.VSR.UI.PowerShellISEAddOn.ViewModel
{
    public class ScriptContentViewModel : BaseViewModel
    {
        public long ID { get; private set; }
        public byte[] Data { get; set; }

        public ScriptContentViewModel(long id, byte[] content)
        {
            SetData(content);
            this.ID = id;
        }

        public void SetData(byte[] data)
        {
            // With null input, Data keeps its previous value; cloning stops later changes to the
            // caller's array from reaching Data.
            if (data != null)
            {
                Data = data.Clone() as byte[];
            }
        }
    }

    public class ScriptContentViewModelComparer : IEqualityComparer<ScriptContentViewModel>
    {
        /// <summary>
        /// Two instances with the same ID count as equal even when their Data differs; the hash
        /// comes from ID to match.
        /// </summary>
        public bool Equals(ScriptContentViewModel x, ScriptContentViewModel y)
        {
            if (x.ID == y.ID)
                return true;

            return false;
        }

        public int GetHashCode(ScriptContentViewModel obj)
        {
            return obj.ID.GetHashCode();
        }
    }
}
