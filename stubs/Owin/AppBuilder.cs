// Stand-in of Owin.IAppBuilder (Katana): the middleware chain that Startup.Configuration builds; the host runs it for
// every request (Hosting.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Owin;

namespace Owin
{
    /// <summary>
    /// Collects middleware in order, and Build nests it from last to first into one function over
    /// IOwinContext. Unlike Katana's IAppBuilder, the interface lacks New and Build, and middleware
    /// sees a context object rather than an environment dictionary.
    /// </summary>
    public interface IAppBuilder
    {
        IDictionary<string, object> Properties { get; }

        /// <summary>Adds a middleware: a Func&lt;Func&lt;IOwinContext, Task&gt;, Func&lt;IOwinContext, Task&gt;&gt;, or an OwinMiddleware type built with args.</summary>
        IAppBuilder Use(object middleware, params object[] args);
    }

    internal class AppBuilder : IAppBuilder
    {
        private readonly List<Func<Func<IOwinContext, Task>, Func<IOwinContext, Task>>> _components = new List<Func<Func<IOwinContext, Task>, Func<IOwinContext, Task>>>();

        public IDictionary<string, object> Properties { get; } = new Dictionary<string, object>();

        public IAppBuilder Use(object middleware, params object[] args)
        {
            var component = middleware as Func<Func<IOwinContext, Task>, Func<IOwinContext, Task>>;
            var type = middleware as Type;
            if (component == null && type != null && typeof(OwinMiddleware).IsAssignableFrom(type))
            {
                component = next =>
                {
                    var instance = (OwinMiddleware)Activator.CreateInstance(type, new object[] { new NextMiddleware(next) }.Concat(args).ToArray());
                    return context => instance.Invoke(context);
                };
            }
            // Any other middleware shape, such as Katana's environment-dictionary delegate, throws
            // here.
            if (component == null)
                throw new ArgumentException("Unsupported middleware: " + middleware);
            _components.Add(component);
            return this;
        }

        /// <summary>The chain, first middleware first; past the last one the request ends as 404.</summary>
        public Func<IOwinContext, Task> Build()
        {
            Func<IOwinContext, Task> app = context =>
            {
                context.Response.StatusCode = 404;
                return Task.CompletedTask;
            };
            for (int i = _components.Count - 1; i >= 0; i--)
                app = _components[i](app);
            return app;
        }

        private class NextMiddleware : OwinMiddleware
        {
            private readonly Func<IOwinContext, Task> _next;

            public NextMiddleware(Func<IOwinContext, Task> next) : base(null)
            {
                _next = next;
            }

            public override Task Invoke(IOwinContext context)
            {
                return _next(context);
            }
        }
    }

    public static class AppBuilderUseExtensions
    {
        public static IAppBuilder Use(this IAppBuilder app, Func<IOwinContext, Func<Task>, Task> handler)
        {
            Func<Func<IOwinContext, Task>, Func<IOwinContext, Task>> component = next => context => handler(context, () => next(context));
            return app.Use(component);
        }

        public static IAppBuilder Use<T>(this IAppBuilder app, params object[] args)
        {
            return app.Use(typeof(T), args);
        }
    }
}
