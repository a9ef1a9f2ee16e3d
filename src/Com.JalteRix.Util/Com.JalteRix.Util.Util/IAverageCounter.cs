namespace Com.JalteRix.Util.Util {
    /// <summary>
    /// Interface for calculating an average value of a counter.
    /// </summary>
    interface IAverageCounter {
        /// <summary>
        /// Adds a sample value of the counter.
        /// </summary>
        /// <param name="newValue">Sample value</param>
        /// <returns>Returns the average value</returns>
        int AddValue(int newValue);

        /// <summary>
        /// Resets the average counter to zero.
        /// </summary>
        void Reset();
    }
}
