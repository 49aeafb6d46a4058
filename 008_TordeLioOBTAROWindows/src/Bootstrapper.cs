using Microsoft.Practices.Prism.Events;
using Microsoft.Practices.Prism.Regions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using TordeLio.OBTARO.DAL;
using TordeLio.OBTARO.Infrastructure;
using TordeLio.OBTARO.Windows.ViewModels;
using TordeLio.OBTARO.Windows.Views;
using TordeLio.OBTAROModule.Analytics.ViewModels;
using TordeLio.OBTAROModule.Analytics.Views;
using TordeLio.OBTAROModule.Login;
using TordeLio.OBTAROModule.MyRoutes;
using TordeLio.OBTAROModule.Toolbar.ViewModels;
using TordeLio.OBTAROModule.Toolbar.Views;
using TordeLio.OBTAROModule.Workspace;
using Unity;
using Unity.Lifetime;

namespace TordeLio.OBTARO.Windows
{
    /// <summary>
    /// Starts the program: builds the container and its shared services, makes the local
    /// database when it is missing, shows the Shell as the main window with a host for the content
    /// region, and loads the modules Login, MyRoutes and Workspace in that order, so the login
    /// view is the first content and login can navigate to "MyRoutesView".
    /// </summary>
    public class Bootstrapper
    {
        public void Run()
        {
            IUnityContainer container = new UnityContainer();
            IRegionManager regionManager = new RegionManager(container);
            container.RegisterInstance<IRegionManager>(regionManager);
            container.RegisterType<IEventAggregator, EventAggregator>(new ContainerControlledLifetimeManager());
            container.RegisterType<IShellViewModel, ShellViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IProgressBarService, ProgressBarService>(new ContainerControlledLifetimeManager());

            // Toolbar and Analytics have no module class.
            container.RegisterType<IToolbarViewViewModel, ToolbarViewViewModel>(new ContainerControlledLifetimeManager());
            container.RegisterType<IAnalyticsViewViewModel, AnalyticsViewViewModel>();
            container.RegisterType<IEndOfReportViewModel, EndOfReportViewModel>();
            container.RegisterTypeForNavigation<EndOfRouteReport>();
            container.RegisterTypeForNavigation<AnalyticsView>();

            DataUtils.CreateDatabaseIfMissing();

            Shell shell = container.Resolve<Shell>();
            ContentControl contentHost = new ContentControl();
            Grid.SetRow(contentHost, 2);
            shell.ShellParentGrid.Children.Add(contentHost);
            RegionManager.SetRegionManager(contentHost, regionManager);
            RegionManager.SetRegionName(contentHost, RegionNames.ContentRegion);

            // The toolbar sits in the header and shows while ShellViewModel.IsToolbarVisible says
            // so (hidden on the login views).
            shell.HeaderView.Content = container.Resolve<ToolbarView>();
            shell.HeaderView.SetBinding(UIElement.VisibilityProperty, new Binding("IsToolbarVisible") { Converter = new BooleanToVisibilityConverter() });

            Application.Current.MainWindow = shell;
            shell.Show();

            container.Resolve<LoginModule>().Initialize();
            container.Resolve<MyRoutesModule>().Initialize();
            container.Resolve<WorkspaceModule>().Initialize();
        }
    }
}
