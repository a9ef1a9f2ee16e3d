/*
 * Wraps another ICredStore and routes items through an ICredContext. Reads unwrap the delegate's
 * item and convert it from its stored form. Writes convert it to the stored form first. Listings
 * are gathered slot by slot, using a filter the context builds for each slot. When the stored name
 * differs from the item's name, the old entry is deleted before the new one is written. Disposal
 * releases the context, while the delegate store is only dropped.
 */
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Windows.CredStore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;

namespace Com.JalteRix.Shared.CredStore
{
    internal class CStore:ICredStore, IDisposable
    {
        private ICredStore _MyStore;
        private ICredContext _MyCContext;

        /// <summary>
        /// The context becomes owned by this object and is disposed with it; the delegate store is
        /// not disposed here.
        /// </summary>
        internal CStore(ICredStore deleg, ICredContext context)
        {
            _MyStore = deleg;
            _MyCContext = context;
        }

        public Util.Windows.CItem GetItem(string id, Util.Windows.CItem access = null, string usage = "")
        {
            string error;
            return GetItem(id, out error, access, usage);
        }

        public Util.Windows.CItem GetItem(string id, out string error, Util.Windows.CItem access = null, string usage = "")
        {
            // The delegate's item is disposed when the block ends, so the caller receives only
            // what ConvertFromStore returns.
            using (Util.Windows.CItem item = _MyStore.GetItem(id, out error, access, usage))
            {
                // ExtractImpl reassigns error, so on failure the caller sees its message rather
                // than the delegate's, and null is returned.
                CItemImpl impl = CItemImpl.ExtractImpl(item, out error);
                if (impl == null)
                    return null;
                return _MyCContext.ConvertFromStore(impl);
            }
        }

        /// <summary>
        /// Appends every delegate match for the slot's filter and returns how many there were. A
        /// warning is logged for leftovers in any slot other than the current one, compared
        /// case-insensitively.
        /// </summary>
        private int _AddFromSlot(List<Util.Windows.CItem> creds, string slot)
        {
            string filter = _MyCContext.MakeSlotFilter(slot);
            var res = _MyStore.GetItems(null, filter).ToList();
            if (res.Count > 0 && !slot.Equals(SlotStrings.PRAEFIX_CREDSTORE_CURR, StringComparison.OrdinalIgnoreCase))
                Log.ASR.WarnFormat("{0} old \'{1}\' store entries left!", res.Count, slot);
            creds.AddRange(res);
            return res.Count;
        }

        /// <summary>
        /// The result is built only from the filters that MakeSlotFilter produces, concatenated in
        /// the order GetSlots lists the slots. Items are returned as the delegate yields them.
        /// </summary>
        public IEnumerable<Util.Windows.CItem> GetItems(Util.Windows.CItem access = null, string filter = "")
        {
            var slots = _MyCContext.GetSlots();
            List<Util.Windows.CItem> creds = new List<Util.Windows.CItem>();
            foreach (string s in slots)
                _AddFromSlot(creds, s);
            return creds;
        }

        /// <summary>
        /// Returns ExtractImpl's error text if the item cannot be unwrapped; otherwise it returns
        /// the delegate's SetItem result.
        /// </summary>
        public string SetItem(Util.Windows.CItem item, Util.Windows.CItem access = null, string usage = "")
        {
            string err;
            CItemImpl impl = CItemImpl.ExtractImpl(item, out err);
            if (impl == null)
                return err;
            using (CItemImpl store_item = _MyCContext.ConvertToStore(impl))
            {
                string orig_name = item.TargetName;
                string new_name = store_item.TargetName;
                // This is an ordinal comparison. For example, an item named "X" whose stored form
                // is named "Y" gets impl.TargetName set to "Y", entry "X" deleted, and then "Y"
                // written; the delete result is ignored.
                if (!string.Equals(orig_name, new_name))
                {
                    impl.TargetName = new_name;
                    // An unnamed item has no earlier entry, so the rename skips the delete.
                    if (!string.IsNullOrEmpty(orig_name))
                        DeleteItem(orig_name, null, "ScriptRunner Rename");
                }
                return _MyStore.SetItem(store_item, access, usage);
            }
        }

        public string DeleteItem(string id, Util.Windows.CItem access = null, string usage = "")
        {
            return _MyStore.DeleteItem(id, access, usage);
        }

        #region IDisposable Support
        private bool disposedValue = false;
        /// <summary>
        /// The disposedValue flag makes repeated calls harmless. Afterwards both fields are null,
        /// so later store calls throw NullReferenceException.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    (_MyCContext as IDisposable)?.Dispose();
                }
                _MyCContext = null;
                _MyStore = null;
                disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
