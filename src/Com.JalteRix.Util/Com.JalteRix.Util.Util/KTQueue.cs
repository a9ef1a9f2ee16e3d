/*
 * Keeps elements in insertion order and gives lookup by key, all under one lock. The dictionary
 * holds the elements and the list holds their keys in order; every change updates both, so each
 * key in the list has an entry in the dictionary.
 */
using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.Util.Util {
    public class KTQueueElement<K, T> where T : class {
        public KTQueueElement(K id, T instance) {
            ID = id;
            Instance = instance;
        }

        /// <summary>
        /// The key cannot change after construction, since the queue files the element under it.
        /// </summary>
        public K ID { get; private set; }

        public T Instance { get; set; }
    }

    /// <summary>
    /// Thread safe FIFO of keyed elements.
    /// </summary>
    public class KTQueue<K, T> where T : class {
        public KTQueue(string dbgName) {
            this.dbgName = dbgName;
        }

        public IEnumerable<K> Keys {
            // Returns a copy of the keys, so callers can enumerate it while the queue changes.
            get { lock (_lock) { return _order.ToList(); } }
        }

        /// <summary>Adds the element unless its key is in the queue.</summary>
        public bool TryAdd(KTQueueElement<K, T> elem) {
            lock (_lock) {
                if (_elements.ContainsKey(elem.ID))
                    return false;
                _elements.Add(elem.ID, elem);
                _order.Add(elem.ID);
                return true;
            }
        }

        public void AddOrUpdate(KTQueueElement<K, T> elem) {
            lock (_lock) {
                // An existing key keeps its place in the order; only the element stored for it is
                // replaced.
                if (!_elements.ContainsKey(elem.ID))
                    _order.Add(elem.ID);
                _elements[elem.ID] = elem;
            }
        }

        /// <summary>The first element, or null; it stays in the queue.</summary>
        public KTQueueElement<K, T> Get() {
            lock (_lock) { return _order.Count == 0 ? null : _elements[_order[0]]; }
        }

        public KTQueueElement<K, T> Get(K key) {
            lock (_lock) {
                KTQueueElement<K, T> elem;
                return _elements.TryGetValue(key, out elem) ? elem : null;
            }
        }

        public bool Remove(KTQueueElement<K, T> elem) {
            lock (_lock) {
                KTQueueElement<K, T> found;
                // The stored element must be this same instance, not just share the key: after
                // AddOrUpdate has replaced it, removing the old element returns false.
                if (!_elements.TryGetValue(elem.ID, out found) || found != elem)
                    return false;
                _elements.Remove(elem.ID);
                _order.Remove(elem.ID);
                return true;
            }
        }

        protected string dbgName;
        private readonly object _lock = new object();
        private Dictionary<K, KTQueueElement<K, T>> _elements = new Dictionary<K, KTQueueElement<K, T>>();
        private List<K> _order = new List<K>();
    }
}
