/*
 * Prism module named ModuleMyRoutes that registers this screen's view and view model with the
 * Unity container. InitializeModule does nothing here.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using TordeLio.OBTAROModule.MyRoutes.Views;
using TordeLio.OBTAROModule.MyRoutes.ViewModels;
using TordeLio.OBTARO.Infrastructure;

namespace TordeLio.OBTAROModule.MyRoutes
{
    [Module(ModuleName = "ModuleMyRoutes")]
    public class MyRoutesModule : ModuleBase
    {
        #region Constructor

        public MyRoutesModule(IUnityContainer container, IRegionManager regionManager)
            : base(container, regionManager)
        {
        }

        #endregion
        protected override void InitializeModule()
        {
        }

        protected override void RegisterTypes()
        {
            // ContainerControlledLifetimeManager makes the container return one shared instance of
            // each. The view is registered as object under the name "MyRoutesView", so it is
            // looked up by that name.
            Container.RegisterType<object, MyRoutesView>("MyRoutesView", new ContainerControlledLifetimeManager());
            Container.RegisterType<IMyRoutesViewViewModel, MyRoutesViewViewModel>(new ContainerControlledLifetimeManager());
        }
    }
}
