using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Security.Claims;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.VSR.Base.ModelData;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Entities.WebApiSupport;

// The controllers name these in the host's namespace (some files don't import WebApiSupport).
namespace Com.JalteRix.VSR.SCR.WebApiHost
{
    /// <summary>The roles (ConfigHelper.GetRoleStrings, or "Everyone") that may call a controller or an action; ASRAuthorizeAttribute checks them.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, AllowMultiple = true)]
    public class AllowRoleAttribute : AuthorizationFilterAttribute
    {
        public string Roles { get; set; }
    }

    /// <summary>A controller or action that callers signed in by HTTP Basic authentication (Web Service Connectors) may call.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class AllowBasicAuthAttribute : Attribute
    {
    }

    /// <summary>Only requests from this machine.</summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Method)]
    public class LocalOnlyAttribute : AuthorizationFilterAttribute
    {
        public override void OnAuthorization(HttpActionContext actionContext)
        {
            // A remote request gets 403; setting Response in a filter ends the request, so the
            // action does not run.
            if (!actionContext.RequestContext.IsLocal)
            {
                Log.WebAPI.WarnFormat("Remote request from {0} denied: local access only.", OwinHelper.GetRequestSource(actionContext));
                actionContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.Forbidden, actionContext.Request, "Local access only.");
            }
        }
    }

    /// <summary>The host's filter of the LocalOnly settings: every request must come from this machine.</summary>
    public class LocalOnlyFilter : LocalOnlyAttribute
    {
        public LocalOnlyFilter(STSOptions options, string route)
        {
        }
    }

    /// <summary>Every request must be authenticated; Basic authentication only where [AllowBasicAuth] allows it (STS BasicConnectorOnly).</summary>
    public class AuthNFilter : AuthorizationFilterAttribute
    {
        private readonly STSOptions _options;
        private readonly string _route;

        public AuthNFilter(STSOptions options, string route)
        {
            _options = options;
            _route = route;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var identity = OwinHelper.GetIdentity(actionContext);
            // A missing or unauthenticated identity gets 401 before any role lookup.
            if (identity == null || !identity.IsAuthenticated)
            {
                actionContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.Unauthorized, actionContext.Request, "Authentication required.");
            }
            else if (_options.BasicConnectorOnly && OwinHelper.IsBasicAuth(identity) && !OwinHelper.ActionHasAttribute<AllowBasicAuthAttribute>(actionContext))
            {
                // Basic authentication is refused only under BasicConnectorOnly, and only where
                // the action lacks [AllowBasicAuth]; other schemes always pass this step.
                Log.WebAPI.WarnFormat("[{0}] Basic authentication denied for {1}/{2}.", identity.Name, _route, OwinHelper.GetRequestODataAction(actionContext));
                actionContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.Forbidden, actionContext.Request,
                    "Basic authentication is only allowed for " + AppStrings.WebSvcConnector + " requests.");
            }
        }
    }

    /// <summary>
    /// Finds the caller's accounts (RoleAssignments) from the claims of the request, registers them as the request's
    /// CurrentRoles and checks the [AllowRole] roles of the controller and the action.
    /// </summary>
    public class ASRAuthorizeAttribute : AuthorizationFilterAttribute
    {
        private readonly IEntitiesHandler _handler;
        private readonly STSOptions _options;
        private readonly string _route;
        private readonly IRoleCache _cache;

        public ASRAuthorizeAttribute(IEntitiesHandler handler, STSOptions options, string route, RoleCache cache)
        {
            _handler = handler;
            _options = options;
            _route = route;
            _cache = cache;
        }

        public override void OnAuthorization(HttpActionContext actionContext)
        {
            var identity = OwinHelper.GetIdentity(actionContext);
            string requestor = OwinHelper.GetRequestOwnerName(actionContext);
            string auth = identity != null ? identity.AuthenticationType : "";
            // One cache entry per authentication type and requestor; without an identity the key
            // is ":" plus the requestor.
            string key = auth + ":" + requestor;

            var roles = _cache.TryGet(key);
            if (roles == null)
            {
                // role claims (of an STS) count only with STS UseRoleClaims
                var claims = OwinHelper.GetClaims(actionContext).Where(c => _options.UseRoleClaims || c.Type != ClaimTypes.Role).ToList();
                // Built only on a cache miss, so changed role assignments show once the cached
                // entry expires.
                var authz = new AuthZManager(_handler.GetCtx().GetEntities<RoleAssignment>());
                // Claims with no match add nothing; Distinct keeps an account matched by several
                // claims once.
                var accounts = claims.SelectMany(c => authz.GetRoles(c.Type, c.Value) ?? new List<RoleAssignment>()).Distinct().ToList();
                // The first claim's issuer names the source; with no claims, the authentication
                // type does.
                string source = claims.Select(c => c.Issuer).FirstOrDefault() ?? auth;
                roles = ODataHelper.GetISystem(_handler).CreateRoles(requestor, auth, accounts, source);
                _cache.Set(key, roles);
                Log.WebAPI.DebugFormat("[{0}] Accounts {1} ({2}).", roles.IdentityName, roles.AccountNames, OwinHelper.GetClaimsString(actionContext, claims));
            }
            // Restricted after the cache step, so the cache keeps the full roles and only end-user
            // app requests are narrowed.
            if (OwinHelper.IsEndUserAppRequest(actionContext))
                roles = roles.EndUserRestricted();
            // Registered even when the role check below fails; AuthorizedController.GetRequestInfo
            // reads these roles and throws 403 without them.
            OwinHelper.RegisterCurrentRoles(actionContext.Request, roles);

            var allowed = OwinHelper.GetAttributes<AllowRoleAttribute>(actionContext);
            // Without any [AllowRole] every caller passes; several attributes are alternatives,
            // and any one matching is enough.
            if (allowed.Count > 0 && !allowed.Any(a => roles.IsInAllowedRole(a.Roles)))
            {
                string msg = string.Format("[{0}] {1}/{2}: role '{3}' required, caller has '{4}'.", roles.IdentityName, _route, OwinHelper.GetRequestControllerName(actionContext),
                    string.Join("' or '", allowed.Select(a => a.Roles)), string.Join(", ", roles.AllowedRoles));
                Log.WebAPI.Warn(msg);
                actionContext.Response = WebApiHelper.MakeMessage(HttpStatusCode.Forbidden, actionContext.Request, AppStrings.PermissionDenied);
            }
        }
    }

    /// <summary>The CurrentRoles of recent callers, for the given number of seconds.</summary>
    public class RoleCache : IRoleCache
    {
        private readonly long _seconds;
        /// <summary>
        /// Keys compare ignoring case; the lock on this dictionary guards both TryGet and Set.
        /// </summary>
        private readonly Dictionary<string, Tuple<CurrentRoles, DateTime>> _entries = new Dictionary<string, Tuple<CurrentRoles, DateTime>>(StringComparer.OrdinalIgnoreCase);

        public RoleCache(long seconds)
        {
            _seconds = seconds;
        }

        public CurrentRoles TryGet(string owner)
        {
            lock (_entries)
            {
                Tuple<CurrentRoles, DateTime> entry;
                // An expired entry counts as missing and is removed here; entries leave the
                // dictionary only through this lookup.
                if (_entries.TryGetValue(owner, out entry) && entry.Item2 > DateTime.UtcNow)
                    return entry.Item1;
                _entries.Remove(owner);
                return null;
            }
        }

        /// <summary>Keeps the roles for ms milliseconds, or for the cache's seconds when ms is 0.</summary>
        public void Set(string owner, CurrentRoles roles, int ms = 0)
        {
            // A negative ms also falls back to the seconds. With seconds 0 and ms 0 the lifetime
            // is zero, nothing is stored, and every request rebuilds its roles.
            var lifetime = ms > 0 ? TimeSpan.FromMilliseconds(ms) : TimeSpan.FromSeconds(_seconds);
            if (lifetime <= TimeSpan.Zero)
                return;
            lock (_entries)
            {
                _entries[owner] = Tuple.Create(roles, DateTime.UtcNow + lifetime);
            }
        }
    }
}
