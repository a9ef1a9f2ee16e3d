using System.Web.Http;
using Com.JalteRix.Util.Entities.Framework;
using Unity;
using Unity.WebApi;

namespace Com.JalteRix.VSR.SCR.WebApiHost {
    public static class Bootstrapper {
        public static void Initialise(HttpConfiguration config, IEntitiesHandler handler) {
            IUnityContainer container = BuildUnityContainer(handler);

            config.DependencyResolver = new UnityDependencyResolver(container);
        }

        private static IUnityContainer BuildUnityContainer(IEntitiesHandler handler) {
            var container = new UnityContainer();

            // register all your components with the container here
            // it is NOT necessary to register your controllers

            container.RegisterInstance(handler);

            // Only the handler is registered, as one shared instance; Unity builds the controllers
            // and passes it to their constructors.
            return container;
        }
    }
}
