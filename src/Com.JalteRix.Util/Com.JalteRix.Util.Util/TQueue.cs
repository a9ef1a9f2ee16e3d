using System.Collections.Generic;
using System.Linq;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Thread safe FIFO of queue elements, with access by ID.
    /// </summary>
    public class TQueue<T> where T : class {
        public TQueue(string name) {
            Name = name;
        }

        public string Name { get; private set; }

        public int Count {
            get { lock (_lock) { return _elements.Count; } }
        }

        public IEnumerable<QueueElement<T>> Values {
            // Returns a list copied under the lock, so callers can enumerate it while others add
            // or remove.
            get { lock (_lock) { return _elements.ToList(); } }
        }

        public void Add(QueueElement<T> elem) {
            lock (_lock) {
                // A re-added ID replaces the old element and moves to the end, so each ID is
                // queued at most once.
                _elements.RemoveAll(e => e.ID == elem.ID);
                _elements.Add(elem);
            }
        }

        /// <summary>The first element, or null; it stays in the queue.</summary>
        public QueueElement<T> GetNext() {
            // Only peeks. Consumers must call Remove once they have handled the element.
            lock (_lock) { return _elements.FirstOrDefault(); }
        }

        /// <summary>Removes the element with the ID; returns it, or null.</summary>
        public QueueElement<T> Remove(long id) {
            lock (_lock) {
                var elem = _elements.FirstOrDefault(e => e.ID == id);
                if (elem != null)
                    _elements.Remove(elem);
                return elem;
            }
        }

        public QueueElement<T> Remove(QueueElement<T> elem) {
            return Remove(elem.ID);
        }

        private readonly object _lock = new object();
        private List<QueueElement<T>> _elements = new List<QueueElement<T>>();
    }
}
