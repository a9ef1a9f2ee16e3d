/*
 * Caches instances by string key in a KTQueue and drops entries older than a maximum age. Each
 * SlotElement records its creation time. Expiry is checked lazily when GetSlotElement reads a key;
 * that call removes stale or wrong-typed entries and returns null for them. Cleanup purges every
 * expired entry by reading each key.
 */
using System;
using System.Linq;
using Com.JalteRix.Util.Logging;

namespace Com.JalteRix.Util.Util {
    public class SlotElement<T> : KTQueueElement<string, T> where T : class {
        public SlotElement(string id, T instance) : base(id, instance) {
            Age = System.DateTime.Now;
        }

        public System.DateTime Age { get; set; }

        public bool IsOld(System.TimeSpan maxage) {
            return System.DateTime.Now > Age + maxage;
        }
    }

    public class SlotCache<T> : KTQueue<string, T> where T : class {
        public SlotCache(System.TimeSpan maxage, string dbgName) : base(dbgName) {
            _MaxAge = maxage;
            // A maximum age of zero or less disables caching: SetSlotElement stores nothing, and
            // GetSlotElement removes whatever it finds.
            _Disabled = _MaxAge.Ticks <= 0;
        }

        public void Cleanup() {
            // Keys are copied first because GetSlotElement may remove entries during the loop.
            var keys = Keys.ToArray();
            foreach(var key in keys) {
                GetSlotElement(key);
            }
        }

        public SlotElement<T> GetSlotElement(string key) {
            var item = Get(key);
            if (item == null)
                return null;

            var slot = item as SlotElement<T>;
            if (slot == null) {
                Log.Util.DbgAssertFormat("FATAL: Unexpected element type [SlotCache {0}({1})]: {2}", dbgName, key, item.GetType().FullName);
                Remove(item);
                return null;
            }

            if (_Disabled || slot.IsOld(_MaxAge)) {
                Remove(slot);
                return null;
            }

            return slot;
        }

        public SlotElement<T> SetSlotElement(string key, T instance) {
            var slot = new SlotElement<T>(key, instance);
            if (!_Disabled)
                AddOrUpdate(slot);
            return slot;
        }

        private bool _Disabled;
        private System.TimeSpan _MaxAge;
    }
}
