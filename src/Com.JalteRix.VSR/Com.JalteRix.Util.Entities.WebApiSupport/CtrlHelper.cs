using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.Settings;

namespace Com.JalteRix.Util.Entities.WebApiSupport
{
    /// <summary>
    /// Ends a request with an HTTP error: the business layer and the controllers throw these, Web API answers them.
    /// </summary>
    public static class CtrlHelper
    {
        /// <summary>400: the request can't be served (the message says why).</summary>
        public static void ThrowWebAPIError(string message)
        {
            ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.BadRequest, message), message);
        }

        /// <summary>The status given: the request can't be served (the message says why).</summary>
        public static void ThrowWebAPIError(HttpStatusCode status, string message)
        {
            ThrowHttpError(WebApiHelper.MakeMessage(status, message), message);
        }

        /// <summary>403: the caller may not do this; logMessage is logged, message (or logMessage) answered.</summary>
        public static void ThrowForbiddenError(string logMessage, string message = null)
        {
            ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.Forbidden, message ?? logMessage), logMessage);
        }

        /// <summary>404: no such entity.</summary>
        public static void ThrowNotFoundError(string message)
        {
            ThrowHttpError(WebApiHelper.MakeMessage(HttpStatusCode.NotFound, message), message);
        }

        /// <summary>
        /// Logs the status as number and name plus logMessage, then throws. Web API sends the
        /// response of an HttpResponseException as it is, and the caller's following lines run only
        /// when no error is thrown.
        /// </summary>
        public static void ThrowHttpError(HttpResponseMessage response, string logMessage)
        {
            Log.OData.WarnFormat("{0} {1}: {2}", (int)response.StatusCode, response.StatusCode, logMessage);
            throw new HttpResponseException(response);
        }

        /// <summary>
        /// Message comes first and status second here, the other way round from MakeMessage.
        /// </summary>
        public static void ThrowHttpError(string message, HttpStatusCode status, string logMessage)
        {
            ThrowHttpError(WebApiHelper.MakeMessage(status, message), logMessage);
        }

        /// <summary>The OData log writes the request lines of its Debug level in debug mode only.</summary>
        public static void OptimizeODataLogging()
        {
            // Only lowers the level, and only when Debug is on outside debug mode; it never raises
            // it again.
            if (!AppEnv.DebugMode && Log.OData.IsDebugEnabled)
                Log.OData.SetLogLevel(Log.Level.Info);
        }
    }
}
