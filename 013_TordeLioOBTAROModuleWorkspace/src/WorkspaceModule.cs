/*
 * Registers the workspace module with Prism under the name ModuleWorkspace and binds its view
 * model and view in the Unity container. InitializeModule does nothing, so the module's only
 * effect comes from these registrations.
 */
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using Unity;
using Unity.Lifetime;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTAROModule.Workspace.Views;

using TordeLio.OBTAROModule.Workspace.ViewModels;

namespace TordeLio.OBTAROModule.Workspace
{
    [Module(ModuleName = "ModuleWorkspace")]
    public class WorkspaceModule : ModuleBase
    {
        public WorkspaceModule(IUnityContainer container, IRegionManager regionManager)
            : base(container, regionManager)
        {
        }

        protected override void InitializeModule()
        {
        }

        protected override void RegisterTypes()
        {
            Container.RegisterType<IWorkspaceViewViewModel, WorkspaceViewViewModel>();
            // The view is registered as object under the name WorkspaceView so it can be resolved
            // by that name. The container-controlled lifetime makes every resolve return the same
            // instance. The view model registration above has no lifetime manager, so Unity
            // creates a new instance each time.
            Container.RegisterType<object, WorkspaceView>("WorkspaceView", new ContainerControlledLifetimeManager());
        }
    }
}
