using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Cors;
using System.Web.Http;
using System.Web.Http.Dispatcher;
using Microsoft.AspNet.OData.Builder;
using Microsoft.AspNet.OData.Extensions;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Entities.Framework;
using Com.JalteRix.Util.Entities.WebApiSupport;
using Com.JalteRix.Util.Util;
using IdentityModel.Owin.BasicAuthentication;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.Security.ActiveDirectory;
using Owin;
using System.Security.Principal;
using Microsoft.IdentityModel.Tokens;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.PerfMonAndEvents;
using Com.JalteRix.Util.Windows;
using Microsoft.OData.Edm;
using Com.JalteRix.Util.DirectoryServices;
using System.IO;

namespace Com.JalteRix.VSR.SCR.WebApiHost
{
	/// <summary>
	/// OWIN creates one instance per opened host and calls Configuration on it. All shared state is
	/// static and must be set by Initialize before the first OpenHost.
	/// </summary>
	public class Startup
	{
		static string _route = "";
		static bool _debugmode = false;
		static IEntitiesHandler _eHandler = null;
		static AppEnv _settings = null;
		static STSOptions _options = null;
		static ServiceEventLogger _logger = null;
		static List<Int32> _ports; // open OWIN pipeline ports

		/// <summary>
		/// OpenHost increments this before WebApp.Start calls Configuration, so the first host sees
		/// 0 and every later host sees a value above 0.
		/// </summary>
		static Int32 _instance = -1; // the first opened host becomes instance 0 (primary), later ones are secondary

		static AverageEMA _RspSizeAvg = new AverageEMA(0.30); // 30% weight of new value (newer values)
		static AverageEMA _RspTimeAvg = new AverageEMA(0.30);
		static MaxCounter _RspSizeMax = new MaxCounter();
		static MaxCounter _RspTimeMax = new MaxCounter();

		static bool _UseMachine = false;

		static long __PREFLIGHT_MAXAGE__ = 600;
		static string __LOCAL_ORIGINS__ = "null, http://localhost, https://localhost";

		public static void test(ODataConventionModelBuilder modelBuilder)
		{
			// remove all unecessary properties with Internal attribute on their class def
			int numr = WebApiHelper.FilterInternalProperties(modelBuilder, _eHandler.GetCtx());
		}

		/// <summary>
		/// The position of a port in _ports is its instance number, because ports are added in the
		/// same order as _instance is incremented. An unknown port gives -1.
		/// </summary>
		private static Int32 _getInstance(Int32 port)
		{
			for (int i = 0; i < _ports.Count; i++) if (_ports[i] == port) return i;
			Log.WebAPI.DbgAssertFormat("???Port {0} is not a valid open OWIN pipeline port", port);
			return -1;
		}

		/// <summary>
		/// Call this once before any OpenHost. It starts a new, empty port list.
		/// </summary>
		public static void Initialize(AppEnv settings, IEntitiesHandler eHandler, string route, STSOptions opt, ServiceEventLogger eventlogger = null, bool debugmode = false)
		{
			Log.OData.DbgAssert(eHandler != null, "Invalid NULL IEntitiesHandler instance");
			Log.OData.DbgAssert(settings != null, "Invalid NULL AppEnv instance");

			_settings = settings;
			_eHandler = eHandler;
			_route = route;
			_options = opt;
			_logger = eventlogger;
			_debugmode = debugmode;
			_ports = new List<Int32>();
		}

		public static IDisposable OpenHost(Int32 port, string url)
		{
			Log.OData.DebugFormat("Start listening on {0}...", url);
			// The port is registered before WebApp.Start so requests on this host can be mapped
			// back to their instance number.
			_ports.Add(port);
			_instance++;
			try
			{
				IDisposable app = WebApp.Start<Startup>(new StartOptions(url) { Port = port });
				return app;
			}
			catch (Exception e)
			{
				string msg = string.Format("Failed to start WebApp on URL '{0}'", url);
				Log.OData.Error(e, msg);
				throw new Exception(msg, e);
			}
		}

		/// <summary>
		/// Each request is counted as denied, failed or neither, never both. The percentage
		/// counters are fed on every request, so successful requests lower the ratios.
		/// </summary>
		internal static void PerfMon_Event(int statusCode, TimeSpan responseTime, int responseSizeKB)
		{
			PerfMon.SCRWebAPI.RequestCount.Inc();
			((PerfmonCounterItems)PerfMon.SCRWebAPI.RequestRate).Inc();
			bool denied = false;
			bool fail = false;

			// 401 and 403 count as denied only. Any other status of 300 or more, including
			// redirects, counts as failed.
			if (statusCode == 401 || statusCode == 403)
			{
				PerfMon.SCRWebAPI.DeniedRequestCount.Inc();
				denied = true;
			}
			else if (statusCode >= 300)
			{
				PerfMon.SCRWebAPI.FailedRequestCount.Inc();
				fail = true;
			}

			PerfMon.SCRWebAPI.DeniedRequestsPerc.Inc(denied);
			PerfMon.SCRWebAPI.FailedRequestsPerc.Inc(fail);

			// Fractions of a millisecond are truncated, so 12.9 ms is recorded as 12.
			int millisecs = (int)responseTime.TotalMilliseconds;
			PerfMon.SCRWebAPI.ResponseTime.Set(millisecs);
			int maxtime = _RspTimeMax.AddValue(millisecs);
			PerfMon.SCRWebAPI.ResponseTimeMax.Set(maxtime);
			int avgtime = _RspTimeAvg.AddValue(millisecs);
			PerfMon.SCRWebAPI.ResponseTimeAvg.Set(avgtime);

			PerfMon.SCRWebAPI.ResponseSize.Set(responseSizeKB);
			int maxsize = _RspSizeMax.AddValue(responseSizeKB);
			PerfMon.SCRWebAPI.ResponseSizeMax.Set(maxsize);
			// we display only a running (EMA) number since start of the service
			int avgsize = _RspSizeAvg.AddValue(responseSizeKB);
			PerfMon.SCRWebAPI.ResponseSizeAvg.Set(avgsize);
		}

		public void Configuration(IAppBuilder appBuilder)
		{
			// Configure Web API for self-host. 
			var config = new HttpConfiguration();
			// This is read while WebApp.Start runs, so it reflects the host that is being opened.
			bool secondary = _instance > 0;

			// first step: ASR runtime information request logging
			Log.OData.DbgAssert(_eHandler != null, "Invalid NULL IEntitiesHandler instance during WebApp.Start");
			// This is registered first, so it wraps CORS, authentication and Web API. It logs
			// every request, including preflights and rejected ones, together with the final
			// status code.
			appBuilder.Use(async (context, next) =>
			{
				string truncatedUrl = StrHelper.TruncateUrl(context.Request.Uri.ToString(), _route);
				ASRuntime requeststart = new ASRuntime(); // get task runtime information

				// prepare the logging string
				var port = context.Request.LocalPort ?? 0;
				int inst = _getInstance(port);
				// Instance 0 gets no prefix; instance 2 is marked "##".
				string inststr = new string('#', inst);
				string source = inststr + OwinHelper.GetRequestSource(context.Request);

				// For logging, every OPTIONS request is treated as a CORS preflight.
				bool isCORS = context.Request.Method.Equals("OPTIONS", StringComparison.OrdinalIgnoreCase);
				string owner = "";
				string corsUri = "";
				if (isCORS)
				{
					if (context.Request.Headers != null && context.Request.Headers.ContainsKey("Origin"))
					{
						corsUri = context.Request.Headers["Origin"];
						owner = "CORS preflight Origin: " + corsUri;
					}
				}
				else
					owner = OwinHelper.GetRequestOwnerDisplayString(context.Request);

				string requestinfo = string.Empty;
				// The User-Agent is logged only for AppStats requests.
				if (truncatedUrl.Trim().EndsWith("AppStats", StringComparison.InvariantCultureIgnoreCase))
				{
					requestinfo = context.Request.Headers.ContainsKey("User-Agent") ? context.Request.Headers.GetValues("User-Agent").FirstOrDefault() : string.Empty;
				}

				string info = string.Format("{0}"                                          // Source
													   + " -> {1} {2} ({3}) {4}",         // Method uri (owner) {runtime info}
													   source,                            // 0
													   context.Request.Method,            // 1
													   truncatedUrl,                      // 2
													   owner,                             // 3
													   requestinfo);                      // 4

				Log.OData.Debug(info); // log to file log as well

				// Log to Application log, use UntilDispose constructor
				lock (RuntimeFeedback._LOCKOBJ_)
				using (new RuntimeLogSwitcher(Log.OData))
				{
					RuntimeFeedback.SuccessEvent(info);
				}

				// As I require the HTTP status code of the response to determine wether the
				// request was denied (http 401 or 403) or a failure (http >= 300)
				// I need to wait here until the pipeline has been terminated.
				using (new PerfmonResourceHelper(PerfMon.SCRWebAPI.ActiveRequests, PerfMon.SCRWebAPI.ActiveRequestTimeAvg, (PerfmonInUsePerc)null, (PerfmonCounterUsage)null))
					await next();

				// content length can be null in some cases
				int kbsize = AvgHelper.RoundToKByte(context.Response.ContentLength.HasValue ? context.Response.ContentLength.Value : 0);
				// This runs after await next(), so the status code and content length are final.
				PerfMon_Event(context.Response.StatusCode, requeststart.Elapsed, kbsize);


				// ASR request logging evaluating the response status code
				bool error = context.Response.StatusCode >= 300;

				string extramsg = "";
				if (context.Response.ReasonPhrase != null)
				{
					extramsg = context.Response.ReasonPhrase;
				}
				if (isCORS)
				{
					if (error)
						extramsg = string.Format("CORS preflight: Origin rejected ({0} {1})", context.Response.StatusCode, extramsg);
					else
						extramsg = "CORS preflight: Origin accepted";
				}

				// prepare the logging string
				string reason = string.Format("{0} <- {1} {2} ({3}KB, {4}ms)", source, context.Response.StatusCode, extramsg, kbsize, (int)requeststart.Elapsed.TotalMilliseconds);
				Log.OData.Debug(reason);

				// Log to Application log, use UntilDispose constructor
				lock (RuntimeFeedback._LOCKOBJ_)
				using (new RuntimeLogSwitcher(Log.OData))
				{
					if (error)
					{
						RuntimeFeedback.ErrorEvent(reason);
						// Only rejected preflights are reported to the event logger, and only when
						// one was supplied.
						if (isCORS && _logger != null) // report the rejected origin
							_logger.EWebAPIRejected(extramsg + " - Origin: " + corsUri, corsUri);
					}
					else
						RuntimeFeedback.SuccessEvent(reason);
				}
			});


			// default origins for local browsers
			RegisterOwinCors(appBuilder, _settings, _debugmode);
			// CORS is registered before authentication, so the CORS middleware can answer
			// preflights before authentication is demanded.
			ConfigureAuth(appBuilder, _options, secondary);

			// all WebApi controllers require authorization
			// Install ASR Authorization, AFTER ASRAuthentication
			if (!secondary && _options.P1LocalOnly || secondary && _options.LocalOnly)
			{
				config.Filters.Add(new LocalOnlyFilter(_options, _route));
			}

			config.Filters.Add(new AuthNFilter(_options, _route));

			// The default is 60 seconds when the setting is absent. A negative value is clamped to
			// 0.
			long rolecachesecs = _settings.INI.GetLong(AppStrings.INI.General.Section, AppStrings.INI.General.RoleCacheSeconds, 60);
			RoleCache cache = new RoleCache(rolecachesecs >= 0 ? rolecachesecs : 0);
			config.Filters.Add(new ASRAuthorizeAttribute(_eHandler, _options, _route, cache));
			config.Filters.Add(new UserLicenseFilter(_eHandler, _options));
			config.Filters.Add(new ControllerExceptionFilter());
			config.Filters.Add(new InvalidModelFilter());
			config.MessageHandlers.Add(new NoCacheMessageHandler());

			WebApiConfigRegister(config, _eHandler, _route, _settings, _debugmode);
			appBuilder.UseWebApi(config);

			// Only the primary host starts the restart timer, so opening a secondary host does not
			// reset it.
			if (!secondary)
				PerfMon.SCRWebAPI.ServiceLastRestart.Start();
		}

		/// <summary>
		/// The primary host always uses Windows authentication. ADFS, Azure AD and Basic apply to
		/// secondary hosts only.
		/// </summary>
		private static void ConfigureAuth(IAppBuilder app, STSOptions options, bool secondary)
		{
			// configure authorization mode, the primary instance always uses Windows Authentication
			if (secondary && options.IsADFSAuth())
			{
				_ConfigureADFS(app, options);
			}
			else if (secondary && options.IsAzureADAuth())
			{
				_ConfigureAAD(app, options);
			}
			else
			{
				_ConfigureWIN(app, options, secondary);
			}
		}

		// configure Windows Authentication (machine & domain accounts)
		// !!!! HttpListener supports Basic Authentication over HTTPS only !!!!
		private static void _ConfigureWIN(IAppBuilder app, STSOptions options, bool secondary)
		{
			bool WINX = secondary ? options.IsWINBasicAuth() : false;

			// WINX turns on HTTP Basic Authentication. It's disabled by default (WindowsAuthentication).
			// Reinstall owin host pipline to allow "Anonymous" connections (for OPTIONS requests) but demand authentication for any other
			var SysListener = (HttpListener)app.Properties[typeof(HttpListener).FullName];
			if (SysListener != null)
			{
				// The listener authenticates before any OWIN middleware runs. OPTIONS must stay
				// anonymous because preflights carry no credentials. With WINX every request
				// passes the listener anonymously and the Basic middleware below does the
				// authentication.
				SysListener.AuthenticationSchemeSelectorDelegate = request => {
					return string.Compare(request.HttpMethod, "OPTIONS", StringComparison.OrdinalIgnoreCase) == 0 ?
						AuthenticationSchemes.Anonymous :
						WINX ? AuthenticationSchemes.Anonymous : AuthenticationSchemes.IntegratedWindowsAuthentication
						;
				};
			}

			if (WINX)
			{
				string realm = AppStrings.ProductRaw;
				// This is static, so it is shared with ValidationFunction and by every host that
				// enables Basic authentication.
				_UseMachine = options.BasicLocalAccounts;
				// Active mode makes the middleware check the Authorization header on every request
				// instead of waiting to be asked.
				app.Use<BasicAuthenticationMiddleware>(new BasicAuthenticationOptions(realm: realm, validationFunction: ValidationFunction) { AuthenticationMode = Microsoft.Owin.Security.AuthenticationMode.Active }) ;
			}
		}

		/// <summary>
		/// Password validation function - the lookup is delegated to the directory services.
		/// Null or Empty user names are denied.
		/// </summary>
		private static Task<IEnumerable<Claim>> ValidationFunction(string id, string secret)
		{
			// Null claims are returned for an empty id or failed validation, and the request stays
			// unauthenticated.
			List<Claim> claims = null;

			if (!string.IsNullOrEmpty(id) && Services.ValidateUser(id, secret, _UseMachine))
			{
				// Validation uses the raw id, but the claims carry the trimmed, normalized name.
				string user = _NormalizeName(id.Trim());

				claims = new List<Claim>();
				// this signature is important for ASRAuthorizeAttribute that uses Thread.CurrentPrincipal.Identity.Name for verification
				claims.Add(new Claim(ClaimTypes.Name, user));
				claims.Add(new Claim(AppStrings.WebSvcConnectorClaim, user));
				claims.Add(new Claim(ClaimTypes.Role, "WebServiceConnector"));
			}

			return Task.FromResult<IEnumerable<Claim>>(claims);
		}

		// interpret user name according to PC vs Domain values
		private static string _NormalizeName(string user)
		{
			string domain = "";
			char[] separators = { '\\' };
			// Only the first backslash splits. "corp\John.Doe" becomes "CORP\john.doe", "John"
			// becomes "john", and "\John" stays unsplit as "\john".
			string[] parsed = user.Split(separators, 2);

			if (parsed.Length == 2 && !string.IsNullOrEmpty(parsed[0]))
			{
				domain = parsed[0].ToUpperInvariant() + @"\";
				user = parsed[1];
			}

			return domain + user.ToLowerInvariant();
		}

		// configure Windows Authentication (Active Directory Federation Services)
		private static void _ConfigureADFS(IAppBuilder app, STSOptions options)
		{
			var addFedOptions = new ActiveDirectoryFederationServicesBearerAuthenticationOptions { MetadataEndpoint = options.ADFSMetadata };

			// The defaults may be null. Audience and issuer are set only when configured;
			// otherwise the library defaults apply.
			var defTokenParam = addFedOptions.TokenValidationParameters;
			if (defTokenParam == null) defTokenParam = new TokenValidationParameters();
			if (!string.IsNullOrEmpty(options.ADFSAudience)) defTokenParam.ValidAudience = options.ADFSAudience;
			if (!string.IsNullOrEmpty(options.ADFSIssuer)) defTokenParam.ValidIssuer = options.ADFSIssuer;
			addFedOptions.TokenValidationParameters = defTokenParam;

			app.UseActiveDirectoryFederationServicesBearerAuthentication(addFedOptions);
		}

		// configure Azure Active Directory bearer authentication
		private static void _ConfigureAAD(IAppBuilder app, STSOptions options)
		{
			var addFedOptions = new WindowsAzureActiveDirectoryBearerAuthenticationOptions { Tenant = options.AADTenant };

			var defTokenParam = addFedOptions.TokenValidationParameters;
			if (defTokenParam == null) defTokenParam = new TokenValidationParameters();
			if (!string.IsNullOrEmpty(options.AADAudience)) defTokenParam.ValidAudience = options.AADAudience;
			addFedOptions.TokenValidationParameters = defTokenParam;

			app.UseWindowsAzureActiveDirectoryBearerAuthentication(addFedOptions);
		}

		/// <summary>
		/// The model is built once and shared by all hosts. Later calls return the cached model and
		/// ignore their arguments.
		/// </summary>
		static IEdmModel _model = null;
		private static IEdmModel _createModel(ISchemaRegistry modelSchemaRegistry, HttpConfiguration config)
		{
			ODataConventionModelBuilder modelBuilder;

			if (config == null)
				modelBuilder = new Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder();
			else
				modelBuilder = new Microsoft.AspNet.OData.Builder.ODataConventionModelBuilder(config);

			Supporter.RegisterModel(modelBuilder);
			ODataHelper.RegisterODataActions(modelBuilder, modelSchemaRegistry);

			// filter out "internal" properties
			modelBuilder.OnModelCreating = ModelBuilderCallback;

			return modelBuilder.GetEdmModel();
		}

		private static IEdmModel _getEdmModel(ISchemaRegistry modelSchemaRegistry, HttpConfiguration config = null)
		{
			if (_model == null) _model = _createModel(modelSchemaRegistry, config);
			return _model;
		}

		public static void ModelBuilderCallback(ODataConventionModelBuilder modelBuilder)
		{
			int numr = WebApiHelper.FilterInternalProperties(modelBuilder, _eHandler.GetCtx());
			Log.OData.InfoFormat("WebAPI startup: Filtering {0} [INTERNAL] properties.", numr);
		}

		/// <summary>
		/// Registers the Web API and OData configuration
		/// </summary>
		private static void WebApiConfigRegister(HttpConfiguration config, IEntitiesHandler eHandler, string route, AppEnv settings, bool debugmode)
		{
			// include detailed client exception messages in responses to local callers only
			config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.LocalOnly;

			// enable $filter, $sort, $top & $skip OData operations when making GET requests using parameter encoding
			// these only work as controller action query parameters when returning IQueryable<T>
			config.AddODataQueryFilter();
			// MaxTop(null) places no upper limit on $top.
			config.Filter().OrderBy().MaxTop(null);   // OData 7 allows a query option only where the configuration says so

			// the entities are not validated by data annotations: no body model validation (it would walk their navigation without end)
			config.Services.Replace(typeof(System.Web.Http.Validation.IBodyModelValidator), null);

			RegisterWebApiCors(config, settings, debugmode);

			if (debugmode) config.Services.Replace(typeof(System.Web.Http.Tracing.ITraceWriter), new TraceWriter());

			IEdmModel edm1 = _getEdmModel(eHandler.GetCtx());
			// The unqualified resolver lets clients call actions without the namespace prefix.
			// Attribute routing conventions are added to the defaults for this route.
			config.MapODataServiceRoute(route, route, b => b.AddService(Microsoft.OData.ServiceLifetime.Singleton, typeof(IEdmModel), sp => edm1)
				.AddService(Microsoft.OData.ServiceLifetime.Singleton, typeof(IEnumerable<Microsoft.AspNet.OData.Routing.Conventions.IODataRoutingConvention>), sp => Microsoft.AspNet.OData.Routing.Conventions.ODataRoutingConventions.CreateDefaultWithAttributeRouting(route, config))
				.AddService(Microsoft.OData.ServiceLifetime.Singleton, typeof(Microsoft.OData.UriParser.ODataUriResolver), sp => new Microsoft.OData.UriParser.UnqualifiedODataUriResolver()));

			// Setup a custom services container to hold service overrides and custom implementations
			Bootstrapper.Initialise(config, eHandler);

			// Controllers are looked up only in this assembly and in the OData assembly.
			config.Services.Replace(typeof(IAssembliesResolver), new MyAssembliesResolver());

			// This is called last so every filter, route and service set above is in place when
			// initialization runs.
			config.EnsureInitialized();
		}

		private static void RegisterOwinCors(IAppBuilder app, AppEnv settings, bool debugmode)
		{
			CorsPolicy corsPolicy = new CorsPolicy()
			{
				AllowAnyMethod = true,
				AllowAnyHeader = true,
				SupportsCredentials = true
			};

			// Browsers may cache a preflight result for 600 seconds (10 minutes).
			corsPolicy.PreflightMaxAge = __PREFLIGHT_MAXAGE__;


			// The static _settings is read here, not the settings parameter.
			IEnumerable<string> origins = _settings.GetCorsOrigins(); // Request Origin header according to http://www.w3.org/TR/cors/
			// Without configured origins every origin is allowed. With any configured, only the
			// three local origins plus the configured ones are allowed. "null" is the origin
			// browsers send for file pages and sandboxed frames.
			if (origins.Count() > 0)
			{
				List<string> allorigins = StrHelper.StringToColl(__LOCAL_ORIGINS__, ',', true).ToList();
				allorigins.AddRange(origins);

				foreach (string origin in allorigins) corsPolicy.Origins.Add(origin);

				CorsOptions corsOptions = new CorsOptions
				{
					PolicyProvider = new CorsPolicyProvider
					{
						PolicyResolver = context => Task.FromResult(corsPolicy)
					}
				};

				Log.WebAPI.WarnFormat("CORS enabled for: {0}", string.Join(", ", allorigins));
				app.UseCors(corsOptions);
			}
			else
			{
				app.UseCors(CorsOptions.AllowAll);
				Log.WebAPI.Warn("CORS enabled for ALL origins!");
			}
		}

		private static void RegisterWebApiCors(HttpConfiguration config, AppEnv settings, bool debugmode)
		{

		}

		System.Type valuesControllerType = typeof(PSScriptController); // throwaway

		#region HELPER CLASSES
		/// <summary>
		/// Provide the HTTP Controllers used in this service
		/// </summary>
		private class MyAssembliesResolver : DefaultAssembliesResolver
		{
			/// <summary>
			/// Startup fails if Microsoft.AspNet.OData.dll is not in the base directory, even
			/// though the assembly is taken from the already loaded type.
			/// </summary>
			public override ICollection<Assembly> GetAssemblies()
			{
				List<Assembly> list = new List<Assembly>()
				{
					Assembly.GetExecutingAssembly()
				};

				string baseDir = AppDomain.CurrentDomain.BaseDirectory;
				foreach (string filename in new string[] { "Microsoft.AspNet.OData.dll" })
				{
					string fullpath = Path.Combine(baseDir, filename);

					if (File.Exists(fullpath))
						list.Add(typeof(Microsoft.AspNet.OData.ODataController).Assembly);
					else
					{
						Log.ASR.ErrorFormat("Could not load '{0}'.", fullpath);
						throw new Exception(string.Format("Could not load '{0}'.", fullpath));
					}
				}

				return list;
			}
		}
		#endregion
	}
}
