/*
 * Fixed strings for logon names, a query parameter hint and local target names.
 */
namespace Com.JalteRix.VSR.Base.ModelData
{
    public static class WellKnownStrings
    {
        // constants
        public static readonly string Unrestricted = "unrestricted";
        public static readonly string AnonymousLogon = "anonymous";
        public static readonly string DefaultLogon = "default";

        public static readonly string QueryParameterHint = "query";

        /// <summary>
        /// All three target constants hold "LOCAL", so comparing text with any one of them matches
        /// all three.
        /// </summary>
        public static readonly string TargetLocalRunAs = "LOCAL";
        public static readonly string TargetLocalLoopback = "LOCAL";
        public static readonly string TargetLocalImpersonate = "LOCAL";
    }
}
