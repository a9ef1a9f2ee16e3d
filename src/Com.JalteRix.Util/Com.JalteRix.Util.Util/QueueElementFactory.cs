using System;

namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Factory to give out queue containers, as well as getting the information of the instance within the queue container.
    /// </summary>
    /// <typeparam name="T">Type of instances to pool</typeparam>
    public interface QueueElementFactory<T> where T : class {
        QueueElement<T> Create(T instance);

        /// <summary>
        /// Takes a long, the same type GetInstanceID returns.
        /// </summary>
        QueueElement<T> Create(long id);

        long GetInstanceID(T instance);

        string GetInstanceName(T instance);

        string GetInstanceInfo(T instance);
    }
}
