// Stand-ins of the OWIN authentication middleware that the web host uses: Basic authentication
// (IdentityModel.Owin.BasicAuthentication: the host's validation function decides) and the AD FS / Azure AD bearer
// token options of the STS modes. AD FS and Azure AD are sign-in services that can't be had here: their middleware is
// a plain stand-in that authenticates nobody, so such requests stay anonymous.
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using System.Threading.Tasks;
using IdentityModel.Owin.BasicAuthentication;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Owin;
using Microsoft.Owin.Security;
using Microsoft.Owin.Security.ActiveDirectory;

namespace Microsoft.Owin.Security
{
    /// <summary>
    /// Basic credentials go through the host's validation function and, if it returns claims,
    /// become the request's user; in active mode a 401 also gets a WWW-Authenticate challenge. The
    /// two Active Directory bearer extensions ignore their options and pass every request on.
    /// </summary>
    public enum AuthenticationMode
    {
        Active,
        Passive
    }
}

namespace IdentityModel.Owin.BasicAuthentication
{
    public class BasicAuthenticationOptions
    {
        public BasicAuthenticationOptions(string realm, Func<string, string, Task<IEnumerable<Claim>>> validationFunction)
        {
            Realm = realm;
            ValidationFunction = validationFunction;
            AuthenticationMode = AuthenticationMode.Active;
        }

        public string Realm { get; private set; }
        public Func<string, string, Task<IEnumerable<Claim>>> ValidationFunction { get; private set; }
        public AuthenticationMode AuthenticationMode { get; set; }
    }

    /// <summary>Signs in the Basic credentials of a request through the validation function; challenges a 401 in active mode.</summary>
    public class BasicAuthenticationMiddleware : OwinMiddleware
    {
        private readonly BasicAuthenticationOptions _options;

        public BasicAuthenticationMiddleware(OwinMiddleware next, BasicAuthenticationOptions options) : base(next)
        {
            _options = options;
        }

        public override async Task Invoke(IOwinContext context)
        {
            var authorization = context.Request.Headers["Authorization"];
            if (authorization != null && authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = null;
                try
                {
                    pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                }
                catch (FormatException)
                {
                }
                int colon = pair == null ? -1 : pair.IndexOf(':');
                if (colon >= 0)
                {
                    var claims = await _options.ValidationFunction(pair.Substring(0, colon), pair.Substring(colon + 1));
                    if (claims != null)
                        context.Request.User = new ClaimsPrincipal(new ClaimsIdentity(claims, "Basic"));
                }
            }
            await Next.Invoke(context);
            if (context.Response.StatusCode == 401 && _options.AuthenticationMode == AuthenticationMode.Active)
                ((HeaderDictionary)context.Response.Headers).Append("WWW-Authenticate", "Basic realm=\"" + _options.Realm + "\"");
        }
    }
}

namespace Microsoft.Owin.Security.ActiveDirectory
{
    public class ActiveDirectoryFederationServicesBearerAuthenticationOptions
    {
        public string MetadataEndpoint { get; set; }
        public TokenValidationParameters TokenValidationParameters { get; set; }
    }

    public class WindowsAzureActiveDirectoryBearerAuthenticationOptions
    {
        public string Tenant { get; set; }
        public TokenValidationParameters TokenValidationParameters { get; set; }
    }
}

namespace Owin
{
    public static class ActiveDirectoryExtensions
    {
        public static IAppBuilder UseActiveDirectoryFederationServicesBearerAuthentication(this IAppBuilder app, ActiveDirectoryFederationServicesBearerAuthenticationOptions options)
        {
            return app.Use((context, next) => next());
        }

        public static IAppBuilder UseWindowsAzureActiveDirectoryBearerAuthentication(this IAppBuilder app, WindowsAzureActiveDirectoryBearerAuthenticationOptions options)
        {
            return app.Use((context, next) => next());
        }
    }
}
