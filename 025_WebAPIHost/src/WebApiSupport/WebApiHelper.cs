using System.Net;
using System.Net.Http;
using System.Text;

namespace Com.JalteRix.Util.Entities.WebApiSupport
{
    /// <summary>
    /// Helpers of the OData host: error answers.
    /// </summary>
    public static partial class WebApiHelper
    {
        /// <summary>An answer with the status and, as its text and reason, the message.</summary>
        public static HttpResponseMessage MakeMessage(HttpStatusCode status, string message)
        {
            return new HttpResponseMessage(status)
            {
                Content = new StringContent(message ?? "", Encoding.UTF8, "text/plain"),
                ReasonPhrase = _Reason(message) ?? status.ToString()
            };
        }

        private static string _Reason(string message)
        {
            if (string.IsNullOrWhiteSpace(message))
                return null;
            var line = message.Replace("\r", " ").Replace("\n", " ");
            return line.Length > 200 ? line.Substring(0, 200) : line;
        }
    }
}
