// ReSharper disable MemberCanBePrivate.Global
// ReSharper disable UnusedAutoPropertyAccessor.Global

namespace Com.JalteRix.Util.RestClient.CredStore
{
    public class CredSvrHelper
    {
        /// <summary>
        /// Switches command logging of the REST client on or off.
        /// </summary>
        /// <param name="set">If <c>true</c> (default), command logging is switched on. If <c>false</c>, it is switched off.</param>
        public static void SetCmdLogging(bool set = true)
        {
            // The flag is static, so this switches command logging for all REST clients in the
            // process at once.
            SimpleRestClient._DO_CMDLOG = set;
        }
    }
}
