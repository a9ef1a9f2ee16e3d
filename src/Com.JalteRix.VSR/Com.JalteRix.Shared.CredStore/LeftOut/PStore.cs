/*
 * Fetches a raw item from the delegate store, then has the context convert it into the item
 * returned to callers. Dispose disposes the context and drops both references, but only drops the
 * delegate store.
 */
using Com.JalteRix.Util.Windows;
using Com.JalteRix.Util.Windows.CredStore;
using System;
using System.Security;

namespace Com.JalteRix.Shared.CredStore {
	/// <summary>
	/// See IPwdStore
	/// </summary>
	internal class PStore : IPwdStore, IDisposable {

		private IPwdStore _MyStore;
		private IPwdContext _MyCContext;
		private bool disposedValue;

		internal PStore(IPwdStore deleg, IPwdContext context) {
			this._MyStore = deleg;
			this._MyCContext = context;
		}

		public CItem GetItem(string id, CItem access = null, string usage = "") {
			string unused;
			return this.GetItem(id, out unused, access, usage);
		}

		public CItem GetItem(string id, out string error, CItem access = null, string usage = "") {
			// The raw item is disposed when this block ends, after ConvertFromStore has built the
			// returned item.
			using (var rawItem = this._MyStore.GetItem(id, out error, null, usage)) {
				var impl = CItemImpl.ExtractImpl(rawItem, out error);
				// On failure, return null, with error left as ExtractImpl set it.
				if (impl == null) {
					return impl;
				}
				return this._MyCContext.ConvertFromStore(impl);
			}
		}

		#region IDisposable Support

		protected virtual void Dispose(bool disposing) {
			if (!disposedValue) {
				if (disposing) {
					this._MyCContext?.Dispose();
				}
				this._MyCContext = null;
				this._MyStore = null;
				disposedValue = true;
			}
		}

		public void Dispose() {
			Dispose(true);
		}
		#endregion

	}

}
