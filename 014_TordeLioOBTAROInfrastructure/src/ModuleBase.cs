using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;

namespace TordeLio.OBTARO.Infrastructure
{
    /// <summary>
    /// Base of the Prism modules: Initialize registers the module's types in the container, then
    /// lets the module place its views.
    /// </summary>
    public abstract class ModuleBase : IModule
    {
        protected ModuleBase(IUnityContainer container, IRegionManager regionManager)
        {
            Container = container;
            RegionManager = regionManager;
        }

        protected IUnityContainer Container { get; private set; }

        protected IRegionManager RegionManager { get; private set; }

        public void Initialize()
        {
            RegisterTypes();
            InitializeModule();
        }

        protected abstract void RegisterTypes();

        protected abstract void InitializeModule();
    }
}
