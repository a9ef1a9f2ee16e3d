// Stand-in of Unity.WebApi's UnityDependencyResolver: Web API asks the Unity container for controllers and
// services; what the container cannot build is left to Web API's defaults (null / empty).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http.Dependencies;

namespace Unity.WebApi
{
    public class UnityDependencyResolver : IDependencyResolver
    {
        private readonly IUnityContainer _container;
        private readonly bool _owned;

        public UnityDependencyResolver(IUnityContainer container) : this(container, false)
        {
        }

        private UnityDependencyResolver(IUnityContainer container, bool owned)
        {
            _container = container;
            _owned = owned;
        }

        public IDependencyScope BeginScope()
        {
            return new UnityDependencyResolver(_container.CreateChildContainer(), true);
        }

        public object GetService(Type serviceType)
        {
            if (serviceType.IsAbstract && !_container.IsRegistered(serviceType))
                return null;
            try
            {
                return _container.Resolve(serviceType, null);
            }
            catch (ResolutionFailedException)
            {
                return null;
            }
        }

        public IEnumerable<object> GetServices(Type serviceType)
        {
            // Gives at most the single default registration, and nothing for an unregistered type;
            // Unity.WebApi's resolver returns the container's ResolveAll result instead.
            return _container.IsRegistered(serviceType) ? new[] { GetService(serviceType) } : Enumerable.Empty<object>();
        }

        public void Dispose()
        {
            if (_owned)
                _container.Dispose();
        }
    }
}
