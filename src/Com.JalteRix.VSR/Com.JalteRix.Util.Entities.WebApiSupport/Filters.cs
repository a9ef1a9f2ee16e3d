/*
 * Hooks into the Web API pipeline at three points. Action filters turn controller exceptions and
 * invalid payloads into 500 and 400 answers built by WebApiHelper.MakeMessage. A delegating
 * handler rewrites the cache headers of each response after the inner pipeline returns it. A trace
 * writer forwards Web API's trace records to the WebAPI log according to their level.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using System.Web.Http.Tracing;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.Util.Entities.WebApiSupport
{
    /// <summary>An exception of a controller becomes a 500 answer with its messages, and is logged.</summary>
    public class ControllerExceptionFilter : ExceptionFilterAttribute
    {
        public override void OnException(HttpActionExecutedContext actionExecutedContext)
        {
            var ex = actionExecutedContext.Exception;
            Log.OData.Error(ex, string.Format("{0} {1} failed.", actionExecutedContext.Request.Method, actionExecutedContext.Request.RequestUri));
            // Assigning Response marks the exception handled, so the client gets this 500 carrying
            // the inner exception messages instead of the default error.
            actionExecutedContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.InternalServerError, actionExecutedContext.Request, ex.GetInnerExceptionsString());
        }
    }

    /// <summary>A request whose payload does not fit the model gets 400 with the model errors.</summary>
    public class InvalidModelFilter : ActionFilterAttribute
    {
        public override void OnActionExecuting(HttpActionContext actionContext)
        {
            // Setting Response here short-circuits the pipeline, so the action itself never runs.
            if (!actionContext.ModelState.IsValid)
                actionContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.BadRequest, actionContext.Request, actionContext.ModelState);
        }
    }

    /// <summary>No answer of the service may be cached.</summary>
    public class NoCacheMessageHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var response = await base.SendAsync(request, cancellationToken);
            response.Headers.CacheControl = new CacheControlHeaderValue { NoCache = true, NoStore = true, MustRevalidate = true };
            response.Headers.Pragma.ParseAdd("no-cache");
            return response;
        }
    }

    /// <summary>Web API's trace (debug mode) into the WebAPI log.</summary>
    public class TraceWriter : ITraceWriter
    {
        public void Trace(HttpRequestMessage request, string category, TraceLevel level, Action<TraceRecord> traceAction)
        {
            if (level == TraceLevel.Off)
                return;
            var record = new TraceRecord(request, category, level);
            // traceAction fills in the record, and only then can the line be formatted from its
            // fields.
            traceAction(record);
            string line = string.Format("{0} {1} {2} {3}{4}", record.Category, record.Operator, record.Operation, record.Message,
                record.Exception != null ? " " + record.Exception.Message : "");
            // Error and Fatal go to Error, Warn goes to Warn, and both Info and Debug land at
            // Debug.
            if (level >= TraceLevel.Error)
                Log.WebAPI.Error(line);
            else if (level == TraceLevel.Warn)
                Log.WebAPI.Warn(line);
            else
                Log.WebAPI.Debug(line);
        }
    }
}
