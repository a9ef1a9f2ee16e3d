namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Container of an instance in a <see cref="TQueue{T}"/>; the instance may be missing (only its ID known, e.g. read from a repository).
    /// </summary>
    public abstract class QueueElement<T> where T : class {
        protected QueueElement(T instance) {
            Instance = instance;
            // _GetID runs from this constructor before the derived constructor body, so it must
            // not rely on fields that body sets.
            ID = _GetID();
        }

        protected QueueElement(long id) {
            ID = id;
        }

        public T Instance { get; set; }

        public long ID { get; private set; }

        public string Name {
            get { return ID.ToString(); }
        }

        public bool IsInRepo { get; set; }

        public bool IsMarked { get; set; }

        public bool HasInstance() {
            return Instance != null;
        }

        protected abstract long _GetID();
    }
}
