// Stand-in of Microsoft.AspNet.WebApi.Owin's UseWebApi: the last middleware hands each request to Web API's HttpServer
// with the OWIN context (MS_OwinContext), the principal and IsLocal, and copies the answer into the OWIN response.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Routing;
using Microsoft.Owin;

namespace Owin
{
    /// <summary>
    /// Adds a last component that never calls next: an HttpServer built once over the configuration
    /// answers each request, and its answer is copied into the OWIN response. Web API's own adapter
    /// instead hands a request that matched no route on to the next middleware.
    /// </summary>
    public static class WebApiAppBuilderExtensions
    {
        public static IAppBuilder UseWebApi(this IAppBuilder app, HttpConfiguration configuration)
        {
            var invoker = new HttpMessageInvoker(new HttpServer(configuration));
            Func<Func<IOwinContext, Task>, Func<IOwinContext, Task>> component = next => context => _Send(invoker, configuration, context);
            return app.Use(component);
        }

        private static async Task _Send(HttpMessageInvoker invoker, HttpConfiguration configuration, IOwinContext context)
        {
            var owin = (OwinRequest)context.Request;
            using (var request = new HttpRequestMessage(new HttpMethod(owin.Method), owin.Uri))
            {
                request.Content = new StreamContent(owin.Body);
                foreach (var key in owin.Headers.Keys)
                {
                    if (!request.Headers.TryAddWithoutValidation(key, owin.Headers.GetValues(key)))
                        request.Content.Headers.TryAddWithoutValidation(key, owin.Headers.GetValues(key));
                }
                request.Properties["MS_OwinContext"] = context;
                request.SetRequestContext(new HttpRequestContext
                {
                    Configuration = configuration,
                    Principal = owin.User,
                    IsLocal = owin.IsLocal,
                    VirtualPathRoot = "/",
                    Url = new UrlHelper(request)
                });
                using (var response = await invoker.SendAsync(request, CancellationToken.None))
                {
                    context.Response.StatusCode = (int)response.StatusCode;
                    context.Response.ReasonPhrase = response.ReasonPhrase;
                    var headers = (HeaderDictionary)context.Response.Headers;
                    var contentHeaders = response.Content != null ? response.Content.Headers : Enumerable.Empty<KeyValuePair<string, IEnumerable<string>>>();
                    foreach (var header in response.Headers.Concat(contentHeaders))
                        foreach (var value in header.Value)
                            headers.Append(header.Key, value);
                    if (response.Content != null)
                    {
                        var bytes = await response.Content.ReadAsByteArrayAsync();
                        await context.Response.Body.WriteAsync(bytes, 0, bytes.Length);
                    }
                    context.Response.ContentLength = context.Response.Body.Length;
                }
            }
        }
    }
}
