/*
 * Read-only counterpart of CStore: it fetches an item from a delegate password store, extracts its
 * CItemImpl and lets an IPwdContext convert it for the caller. The context is disposed together
 * with this wrapper.
 */
using System;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Shared.CredStore {
    internal class PStore : IPwdStore {
        internal PStore(IPwdStore deleg, IPwdContext context) {
            _MyStore = deleg;
            _MyCContext = context;
        }

        private IPwdStore _MyStore;
        private IPwdContext _MyCContext;

        #region IPwdStore Support
        public CItem GetItem(string id, CItem access = null, string usage = "") {
            return GetItem(id, out var error, access, usage);
        }

        /// <summary>
        /// The delegate is always asked with a null access item, whatever the caller passes.
        /// ExtractImpl's error replaces the delegate's, and null comes back when extraction fails.
        /// The fetched item is disposed after conversion, so the context must return an independent
        /// item.
        /// </summary>
        public CItem GetItem(string id, out string error, CItem access = null, string usage = "") {
            using (var _item = _MyStore.GetItem(id, out error, null, usage)) {
                var _itemEx = CItemImpl.ExtractImpl(_item, out error);
                if (_itemEx == null) {
                    return _itemEx;
                }
                return _MyCContext.ConvertFromStore(_itemEx);
            }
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
