// Stand-in of Microsoft.Owin.Cors and System.Web.Cors (Microsoft.AspNet.Cors): the CORS middleware answers a preflight
// of an allowed origin with the CORS headers of the policy, refuses one of another origin (400, no CORS headers), and
// adds the allow-origin headers to the answers of allowed origins.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;
using Microsoft.Owin.Cors;

namespace System.Web.Cors
{
    /// <summary>
    /// Checks the request's Origin against the policy the provider resolves, and writes CORS
    /// headers before the rest of the chain runs or in place of it. Requests without an Origin pass
    /// on untouched.
    /// </summary>
    public class CorsPolicy
    {
        public bool AllowAnyHeader { get; set; }
        public bool AllowAnyMethod { get; set; }
        public bool AllowAnyOrigin { get; set; }
        public bool SupportsCredentials { get; set; }
        public long? PreflightMaxAge { get; set; }
        public IList<string> Origins { get; } = new List<string>();

        internal bool IsAllowed(string origin)
        {
            return AllowAnyOrigin || Origins.Any(o => o.Equals(origin, StringComparison.OrdinalIgnoreCase));
        }
    }
}

namespace Microsoft.Owin.Cors
{
    using System.Web.Cors;

    public class CorsPolicyProvider
    {
        public Func<IOwinRequest, Task<CorsPolicy>> PolicyResolver { get; set; }
    }

    public class CorsOptions
    {
        public CorsPolicyProvider PolicyProvider { get; set; }

        public static CorsOptions AllowAll
        {
            get
            {
                var policy = new CorsPolicy { AllowAnyHeader = true, AllowAnyMethod = true, AllowAnyOrigin = true, SupportsCredentials = true };
                return new CorsOptions { PolicyProvider = new CorsPolicyProvider { PolicyResolver = request => Task.FromResult(policy) } };
            }
        }
    }
}

namespace Owin
{
    public static class CorsExtensions
    {
        public static IAppBuilder UseCors(this IAppBuilder app, CorsOptions options)
        {
            return app.Use(async (context, next) =>
            {
                var origin = context.Request.Headers["Origin"];
                if (origin == null)
                {
                    await next();
                    return;
                }
                var policy = await options.PolicyProvider.PolicyResolver(context.Request);
                bool allowed = policy != null && policy.IsAllowed(origin);
                var headers = (HeaderDictionary)context.Response.Headers;
                bool preflight = context.Request.Method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase)
                                 && context.Request.Headers.ContainsKey("Access-Control-Request-Method");
                if (allowed)
                {
                    headers["Access-Control-Allow-Origin"] = policy.AllowAnyOrigin && !policy.SupportsCredentials ? "*" : origin;
                    if (policy.SupportsCredentials)
                        headers["Access-Control-Allow-Credentials"] = "true";
                }
                if (!preflight)
                {
                    await next();
                    return;
                }
                if (!allowed)
                {
                    context.Response.StatusCode = 400;
                    return;
                }
                var method = context.Request.Headers["Access-Control-Request-Method"];
                // The policy has no lists of methods or headers. Without the any-flags, a
                // preflight still gets 200, only lacking those headers, where the framework's
                // engine would refuse unlisted ones.
                if (policy.AllowAnyMethod)
                    headers["Access-Control-Allow-Methods"] = method;
                var requested = context.Request.Headers["Access-Control-Request-Headers"];
                if (policy.AllowAnyHeader && !string.IsNullOrEmpty(requested))
                    headers["Access-Control-Allow-Headers"] = requested;
                if (policy.PreflightMaxAge.HasValue)
                    headers["Access-Control-Max-Age"] = policy.PreflightMaxAge.Value.ToString();
                context.Response.StatusCode = 200;
            });
        }
    }
}
