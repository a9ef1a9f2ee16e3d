namespace Com.JalteRix.VSR.Base.Services
{
    /// <summary>
    /// quasi singleton service
    /// </summary>
    public interface IRoleCache
    {
        /// <summary>
        /// Lookup and storage are keyed by the same owner string.
        /// </summary>
        CurrentRoles TryGet(string owner);
        /// <summary>
        /// Callers may omit ms, which then defaults to 0.
        /// </summary>
        void Set(string owner, CurrentRoles roles, int ms = 0);
    }
}
