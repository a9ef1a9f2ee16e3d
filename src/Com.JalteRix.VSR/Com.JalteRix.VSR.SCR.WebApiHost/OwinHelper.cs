/*
 * Static helpers that pull per-request data out of Web API action contexts and OWIN requests. The
 * authentication stage stores a CurrentRoles object in the request properties, and
 * AuthorizedController reads it back through GetCurrentRoles later in the same request. The other
 * helpers classify the calling app by a request header and read controller and action names. They
 * also derive an owner name and a log display string from the identity, its claims or the
 * Authorization header. The rest return the source address, look up filter attributes and format
 * claims for logging. Most helpers return an empty string or null rather than throwing when data
 * is missing.
 */
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Security.Principal;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Filters;
using Microsoft.Owin;
using Microsoft.Owin.Security;

namespace Com.JalteRix.VSR.SCR.WebApiHost {

    public static class OwinHelper {

        public static void RegisterCurrentRoles(HttpRequestMessage request, CurrentRoles currentRoles) {
            // Properties is a dictionary and Add throws on a duplicate key, so this may run only
            // once per request.
            request.Properties.Add(AppStrings.WebApiProperties.CurrentRolesKey, currentRoles);
        }


        public static CurrentRoles GetCurrentRoles(HttpRequestMessage request) {
            var props = request.Properties;
            if (props.ContainsKey(AppStrings.WebApiProperties.CurrentRolesKey)) {
                // A stored value of another type yields null, the same as a missing key.
                return props[AppStrings.WebApiProperties.CurrentRolesKey] as CurrentRoles;
            }
            return null;
        }

        /// <summary>
        /// True when the header is present and is not the OP value. For example, a header value
        /// matching neither the OP nor the EU constant makes both this method and
        /// IsDelegateAppRequest return true, while a missing header makes both return false.
        /// </summary>
        public static bool IsEndUserAppRequest(HttpActionContext actionContext) {
            string requestorHeader = _GetAppHeader(actionContext, AppStrings.HttpHeaderName);
            if (requestorHeader == null) {
                return false;
            }
            if (requestorHeader.Equals(AppStrings.HttpHeaderAppOP, StringComparison.Ordinal)) {
                return false;
            }
            return true;
        }

        public static bool IsDelegateAppRequest(HttpActionContext actionContext) {
            string requestorHeader = _GetAppHeader(actionContext, AppStrings.HttpHeaderName);
            if (requestorHeader == null) {
                return false;
            }
            if (requestorHeader.Equals(AppStrings.HttpHeaderAppEU, StringComparison.Ordinal)) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Null means the request, its headers or the named header is missing. Several values are
        /// joined with no separator, so "a" and "b" give "ab"; an empty string comes back when the
        /// values cannot be read.
        /// </summary>
        private static String _GetAppHeader(HttpActionContext actionContext, string name) {
            if ((actionContext.Request == null) || (actionContext.Request.Headers == null)) {
                return null;
            }

            HttpRequestHeaders reqHeaders = actionContext.Request.Headers;
            if (!reqHeaders.Contains(name)) {
                return null;
            }

            IEnumerable<string> requestorHeaderValues;
            if (reqHeaders.TryGetValues(name, out requestorHeaderValues)) {
                return String.Join("", requestorHeaderValues);
            }
            return "";
        }


        /// <summary>
        /// Missing descriptors and whitespace-only names both come back as an empty string.
        /// </summary>
        public static String GetRequestControllerName(HttpActionContext actionContext) {
            String controllerName = String.Empty;
            if (actionContext != null
                && actionContext.ControllerContext != null
                && actionContext.ControllerContext.ControllerDescriptor != null) {

                controllerName = actionContext.ControllerContext.ControllerDescriptor.ControllerName;
            }
            if (String.IsNullOrWhiteSpace(controllerName)) {
                return String.Empty;
            }
            return controllerName;
        }

        /// <summary>
        /// Takes the last URI path segment without its slashes. For example, "/odata/Items(5)" has
        /// the segments "/", "odata/" and "Items(5)", which gives "Items(5)". A root path has only
        /// one segment, so last is 0 and the result is empty.
        /// </summary>
        public static String GetRequestODataAction(HttpActionContext actionContext) {
            if (actionContext != null
                && actionContext.Request != null
                && actionContext.Request.RequestUri != null) {
                String[] segs = actionContext.Request.RequestUri.Segments;
                int last = segs.Length - 1;
                if (last > 0) {
                    return segs[last].Trim('/');
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Uses identity.Name when it is non-empty. Otherwise, for claims identities, it falls back
        /// to the first match from a fixed list of standard name, identifier, UPN, email,
        /// given-name and account-name claim types. Other identity kinds, or no match, give an
        /// empty string.
        /// </summary>
        public static String GetRequestOwnerName(IIdentity identity) {

            if (identity == null) {
                return String.Empty;
            }

            if (!String.IsNullOrEmpty(identity.Name)) {
                return identity.Name;
            }

            ClaimsIdentity cIdentity = identity as ClaimsIdentity;
            if (cIdentity != null) {
                Claim nameClaim = null;

                if(! string.IsNullOrWhiteSpace(cIdentity.NameClaimType)) {
                    cIdentity.FindFirst(cIdentity.NameClaimType);
                }

                // The order of these lookups sets the priority: once a claim is found, the later
                // types are not consulted.
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/nameidentifier");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/upn");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/emailaddress");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/ws/2005/05/identity/claims/givenname");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/claims/CommonName");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/claims/EmailAddress");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.xmlsoap.org/claims/UPN");
                }
                if (nameClaim == null) {
                    nameClaim = cIdentity.FindFirst("http://schemas.microsoft.com/ws/2008/06/identity/claims/windowsaccountname");
                }
                if (nameClaim != null) {
                    return nameClaim.Value;
                }
            }
            return String.Empty;
        }

        public static String GetRequestOwnerName(HttpActionContext actionContext) {
            var principal = actionContext.RequestContext.Principal;
            if (principal != null) {
                return GetRequestOwnerName(principal.Identity);
            }
            return String.Empty;
        }

        public static String GetRequestOwnerDisplayString(IPrincipal principal) {
            if (principal == null) {
                return String.Empty;
            }
            return GetRequestOwnerDisplayString(principal.Identity);
        }

        /// <summary>
        /// Authenticated identities give "AuthenticationType:name", for example "Basic:user1";
        /// unauthenticated ones give "NOAUTH:name", and the name may be empty.
        /// </summary>
        public static String GetRequestOwnerDisplayString(IIdentity identity) {
            if (identity == null) {
                return String.Empty;
            }
            if (identity.IsAuthenticated) {
                return string.Format("{0}:{1}", identity.AuthenticationType, GetRequestOwnerName(identity));
            }
            return string.Format("NOAUTH:{0}", GetRequestOwnerName(identity));
        }

        /// <summary>
        /// With no user on the OWIN request, the Authorization header is located by a
        /// case-insensitive key match and only a shortened form of its value from
        /// StrHelper.Truncate is returned.
        /// </summary>
        public static string GetRequestOwnerDisplayString(IOwinRequest request) {
            if (request.User != null) {
                return GetRequestOwnerDisplayString(request.User);
            }
            foreach (var key in request.Headers.Keys) {
                if (key.Equals("Authorization", StringComparison.OrdinalIgnoreCase)) {
                    var authHeader = request.Headers[key];
                    if (authHeader == null) {
                        return string.Empty;
                    }
                    return StrHelper.Truncate(authHeader, 15, "...", 3);
                }
            }
            return String.Empty;
        }

        /// <summary>
        /// Empty when the request context has no principal.
        /// </summary>
        public static String GetRequestOwnerDisplayString(HttpActionContext actionContext) {
            var requestor = String.Empty;
            var principal = actionContext.RequestContext.Principal;
            if (principal != null) {
                requestor = GetRequestOwnerDisplayString(principal);
            }
            return requestor;
        }

        public static IIdentity GetIdentity(HttpActionContext actionContext) {
            var principal = actionContext.RequestContext.Principal;
            if (principal != null) {
                return principal.Identity;
            }
            return null;
        }

        public static bool IsBasicAuth(IIdentity id) {
            // The scheme compare ignores case, and a null AuthenticationType gives false.
            if ((id != null) && "Basic".Equals(id.AuthenticationType, StringComparison.OrdinalIgnoreCase)) {
                return true;
            }
            return false;
        }

        public static bool IsBasicAuth(HttpActionContext actionContext) {
            return IsBasicAuth(GetIdentity(actionContext));
        }

        /// <summary>
        /// Only available when the request runs under OWIN hosting; otherwise the result is an
        /// empty string.
        /// </summary>
        public static String GetRequestSourceIP(HttpActionContext actionContext) {
            var request = GetOwinRequest(actionContext);
            if (request != null) {
                return request.RemoteIpAddress;
            }
            return String.Empty;
        }

        public static String GetRequestSource(IOwinRequest request) {
            // Formats the address and port as "address:port".
            return string.Format("{0}:{1}", request.RemoteIpAddress, request.RemotePort);
        }

        public static String GetRequestSource(HttpActionContext actionContext) {
            var request = GetOwinRequest(actionContext);
            if (request != null) {
                return GetRequestSource(request);
            }
            // "local" is used only when there is no OWIN request to read an address from.
            if (actionContext.RequestContext.IsLocal) {
                return "local";
            }
            return String.Empty;
        }

        public static OwinContext GetOwinContext(HttpActionContext actionContext) {
            var props = actionContext.Request.Properties;
            // OWIN-hosted Web API keeps the OWIN context in the request properties under this key;
            // a context of another concrete type yields null.
            if (props.ContainsKey("MS_OwinContext")) {
                return props["MS_OwinContext"] as OwinContext;
            }
            return null;
        }

        public static IOwinRequest GetOwinRequest(HttpActionContext actionContext) {
            var context = GetOwinContext(actionContext);
            if (context != null) {
                return context.Request;
            }
            return null;
        }

        /// <summary>
        /// Checks the action first and then the controller; an attribute at either level counts.
        /// </summary>
        public static bool ActionHasAttribute<AttributeType>(HttpActionContext actionContext)
                where AttributeType : Attribute {

            if (actionContext.ActionDescriptor.GetCustomAttributes<AttributeType>().Any()) {
                return true;
            }
            if (actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AttributeType>().Any()) {
                return true;
            }
            return false;
        }

        public static IList<AttributeType> GetAttributes<AttributeType>(HttpActionContext actionContext)
            where AttributeType : AuthorizationFilterAttribute {
            var custAttrs = new List<AttributeType>();
            // Each InsertRange puts its items at the front, so the controller-level attributes end
            // up ahead of the action-level ones; a controller with A and an action with B give the
            // list A, B.
            custAttrs.InsertRange(0, actionContext.ActionDescriptor.GetCustomAttributes<AttributeType>(true));
            custAttrs.InsertRange(0, actionContext.ControllerContext.ControllerDescriptor.GetCustomAttributes<AttributeType>(true));
            return custAttrs;
        }

        /// <summary>
        /// Prefers the claims of the principal's primary ClaimsIdentity over the claims of all its
        /// identities. A null principal yields an empty list, not null.
        /// </summary>
        public static IEnumerable<Claim> GetClaims(ClaimsPrincipal principal) {
            if (principal != null) {
                var cid = principal.Identity as ClaimsIdentity;
                if (cid != null) {
                    return cid.Claims;
                }
                return principal.Claims;
            }
            return new List<Claim>();
        }

        public static IEnumerable<Claim> GetClaims(HttpActionContext actionContext) {
            // Windows principals are read through UserClaims; every other principal goes through
            // the ClaimsPrincipal overload, which returns an empty list for a principal that is
            // not a ClaimsPrincipal.
            var wPrincipal = actionContext.RequestContext.Principal as WindowsPrincipal;
            if (wPrincipal != null) {
                return wPrincipal.UserClaims;
            }
            return GetClaims(actionContext.RequestContext.Principal as ClaimsPrincipal);
        }

        public static string GetClaimsString(HttpActionContext actionContext) {
            var claimlist = GetClaims(actionContext);
            return GetClaimsString(actionContext, claimlist);
        }

        public static string GetClaimsString(HttpActionContext actionContext, IEnumerable<Claim> claimlist) {
            var claimString = "";
            // With no claims, the string names the principal's runtime type, or stays empty when
            // there is no principal at all.
            if (claimlist.Count() == 0) {
                if (actionContext.RequestContext.Principal != null) {
                    claimString = String.Format("Unknown principal: {0}", actionContext.RequestContext.Principal.GetType());
                }
            } else {
                foreach (var claim in claimlist) {
                    // Each claim is written as "shortType=value;" with the entries run together,
                    // for example "name=user1;role=reader;".
                    claimString += String.Format("{0}={1};", ShortTypeName(claim), claim.Value);
                }
            }
            return claimString;
        }

        // Make the claim's type name shorter
        public static string ShortTypeName(Claim claim) {
            // Keeps the last non-empty slash-separated part, so a URI-style type ending in
            // "/claims/name" becomes "name", and "a/b/" becomes "b". Types with no slash, or made
            // only of slashes, are returned unchanged.
            var n = claim.Type;
            if (n.Contains('/')) {
                var chrs = new char[] { '/' };
                var ns = n.Split(chrs, StringSplitOptions.RemoveEmptyEntries);
                if (ns.Length > 0) {
                    n = ns[ns.Length - 1];
                }
            }
            return n;
        }
    }
}
