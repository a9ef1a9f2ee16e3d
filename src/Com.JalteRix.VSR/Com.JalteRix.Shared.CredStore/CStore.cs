/*
 * Wraps a delegate credential store and sends each item through an ICredContext. Reads fetch,
 * extract and convert; writes convert first and may rename the target before storing. Listing
 * gathers each context slot through a filter the context builds. The context is disposed with this
 * wrapper, so it must stay alive until then.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;

namespace Com.JalteRix.Shared.CredStore {
    internal class CStore : ICredStore, IDisposable {
        internal CStore(ICredStore deleg, ICredContext context) {
            _MyStore = deleg;
            _MyCContext = context;
        }

        private ICredStore _MyStore;
        private ICredContext _MyCContext;

        #region ICredStore Support

        /// <summary>
        /// Not supported here; any call throws NotSupportedException.
        /// </summary>
        public CItem Prepare(CItem item) {
            throw new NotSupportedException();
        }

        #endregion ICredStore Support


        #region IPwdStore Support
        public CItem GetItem(string id, CItem access = null, string usage = "") {
            return GetItem(id, out var error, access, usage);
        }

        /// <summary>
        /// ExtractImpl's error replaces the delegate's, and null comes back when extraction fails.
        /// The fetched item is disposed when the using block ends, so the converted result must not
        /// depend on it.
        /// </summary>
        public CItem GetItem(string id, out string error, CItem access = null, string usage = "") {
            using (var _item = _MyStore.GetItem(id, out error, access, usage)) {
                var _itemEx = CItemImpl.ExtractImpl(_item, out error);
                if (_itemEx == null) {
                    return null;
                }
                return _MyCContext.ConvertFromStore(_itemEx);
            }
        }

        /// <summary>
        /// Appends the delegate entries matching the slot's filter and returns their count. Entries
        /// in any slot other than the current one are logged as leftovers; for example, 3 entries
        /// under ASR give a warning with 3.
        /// </summary>
        private int _AddFromSlot(List<CItem> creds, string slot) {
            var filter = _MyCContext.MakeSlotFilter(slot);
            var help = _MyStore.GetItems(null, filter).ToList();
            if (help.Count > 0 && !slot.Equals(SlotStrings.PRAEFIX_CREDSTORE_CURR, StringComparison.OrdinalIgnoreCase)) {
                Log.ASR.WarnFormat("{0} old '{1}' store entries left!", help.Count, slot);
            }
            creds.AddRange(help);
            return help.Count;
        }
        
        /// <summary>
        /// The result concatenates each slot's entries in the order GetSlots returns them.
        /// </summary>
        public IEnumerable<CItem> GetItems(CItem access = null, string filter = "") {
            var slots = _MyCContext.GetSlots();
            var _Result = new List<CItem>();
            foreach (var slot in slots) {
                _AddFromSlot(_Result, slot);
            }
            return _Result;
        }
                
        /// <summary>
        /// Returns ExtractImpl's error when extraction fails, otherwise the delegate's result.
        /// </summary>
        public string SetItem(CItem item, CItem access = null, string usage = "") {
            var _item = CItemImpl.ExtractImpl(item, out var error);
            if (_item == null) {
                return error;
            }
            using (var _MyItem = _MyCContext.ConvertToStore(_item)) {
                string _was = item.TargetName;
                string _is = _MyItem.TargetName;
                // If conversion chose a new target name, the extracted item takes that name and
                // any entry under the old name is deleted before the write, so the credential is
                // not kept under both names.
                if (!string.Equals(_was, _is)) {
                    _item.TargetName = _is;
                    if (!string.IsNullOrEmpty(_was)) {
                        DeleteItem(_was, null, "ScriptRunner Rename");
                    }
                }
                return _MyStore.SetItem(_MyItem, access, usage);
            }
        }

        public string DeleteItem(string id, CItem access = null, string usage = "") {
            return _MyStore.DeleteItem(id, access, usage);
        }
        #endregion IPwdStore Support

        #region IDisposable Support
        private bool disposedValue = false; // Dient zur Erkennung redundanter Aufrufe.

        /// <summary>
        /// Runs once: it disposes the context and clears both references.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    _MyCContext?.Dispose();
                }

                _MyCContext = null;
                _MyStore = null;
                disposedValue = true;
            }
        }

        // Dieser Code wird hinzugefügt, um das Dispose-Muster richtig zu implementieren.
        public void Dispose() {
            // Ändern Sie diesen Code nicht. Fügen Sie Bereinigungscode in Dispose(bool disposing) weiter oben ein.
            Dispose(true);
        }
        #endregion IDisposable Support
    }
}
