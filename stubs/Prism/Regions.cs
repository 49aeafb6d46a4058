// Stand-in for Microsoft.Practices.Prism.Regions (Prism for WPF): region manager, view registration
// and navigation, INavigationAware and IRegionMemberLifetime, with the members the OBTARO code calls.
//
// How a region gets its host (single-content regions on a ContentControl), as in Prism:
// RegionManager.SetRegionManager(shell, regionManager) on the window (the value is inherited down the
// tree) and RegionManager.SetRegionName(someContentControl, "ContentRegion"); the host is attached as
// soon as the ContentControl can see a region manager, at the latest when it is loaded.
// Views may be registered and navigated to before the host is attached: the region keeps them and
// shows its active view once the host arrives.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Unity;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);

        void RequestNavigate(string regionName, Uri source);

        void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback);
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    /// <summary>
    /// A view (or its DataContext) whose KeepAlive is false is removed from the region when it is
    /// navigated away from.
    /// </summary>
    public interface IRegionMemberLifetime
    {
        bool KeepAlive { get; }
    }

    public class NavigationContext
    {
        public NavigationContext(string regionName, Uri uri)
        {
            RegionName = regionName;
            Uri = uri;
        }

        public string RegionName { get; private set; }

        public Uri Uri { get; private set; }
    }

    public class NavigationResult
    {
        public NavigationResult(NavigationContext context, bool? result, Exception error = null)
        {
            Context = context;
            Result = result;
            Error = error;
        }

        public NavigationContext Context { get; private set; }

        public bool? Result { get; private set; }

        public Exception Error { get; private set; }
    }

    /// <summary>
    /// A single-active region: it holds views, one of which is active and shown as the Content of
    /// the host ContentControl (when a host is attached).
    /// </summary>
    public class Region
    {
        private readonly List<object> _views = new List<object>();

        public Region(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public ContentControl Host { get; private set; }

        public IEnumerable<object> Views { get { return _views.ToArray(); } }

        public object ActiveView { get; private set; }

        public void Add(object view)
        {
            if (!_views.Contains(view))
                _views.Add(view);
            // Like a ContentControl region in Prism: the first view added becomes active.
            if (ActiveView == null)
                Activate(view);
        }

        public void Activate(object view)
        {
            if (!_views.Contains(view))
                _views.Add(view);
            ActiveView = view;
            if (Host != null)
                Host.Content = view;
        }

        public void Remove(object view)
        {
            _views.Remove(view);
            if (ReferenceEquals(ActiveView, view))
            {
                ActiveView = null;
                if (Host != null)
                    Host.Content = null;
            }
        }

        internal void SetHost(ContentControl host)
        {
            Host = host;
            if (host != null)
                host.Content = ActiveView;
        }
    }

    public class RegionManager : IRegionManager
    {
        private readonly IUnityContainer _container;
        private readonly Dictionary<string, Region> _regions = new Dictionary<string, Region>();

        public RegionManager(IUnityContainer container)
        {
            _container = container;
        }

        #region Attached properties (region hosts)

        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager),
                new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetRegionName(DependencyObject element)
        {
            return (string)element.GetValue(RegionNameProperty);
        }

        public static void SetRegionName(DependencyObject element, string value)
        {
            element.SetValue(RegionNameProperty, value);
        }

        public static IRegionManager GetRegionManager(DependencyObject element)
        {
            return (IRegionManager)element.GetValue(RegionManagerProperty);
        }

        public static void SetRegionManager(DependencyObject element, IRegionManager value)
        {
            element.SetValue(RegionManagerProperty, value);
        }

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = d as ContentControl;
            if (host == null || string.IsNullOrEmpty(e.NewValue as string))
                return;
            if (!TryAttach(host))
            {
                RoutedEventHandler onLoaded = null;
                onLoaded = (s, a) =>
                {
                    host.Loaded -= onLoaded;
                    TryAttach(host);
                };
                host.Loaded += onLoaded;
            }
        }

        private static bool TryAttach(ContentControl host)
        {
            var manager = GetRegionManager(host) as RegionManager;
            if (manager == null)
                return false;
            manager.GetRegion(GetRegionName(host)).SetHost(host);
            return true;
        }

        #endregion

        public Region GetRegion(string regionName)
        {
            lock (_regions)
            {
                Region region;
                if (!_regions.TryGetValue(regionName, out region))
                {
                    region = new Region(regionName);
                    _regions[regionName] = region;
                }
                return region;
            }
        }

        /// <summary>
        /// Resolves a new view of the given type from the container and adds it to the region.
        /// </summary>
        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            OnUiThread(() => GetRegion(regionName).Add(_container.Resolve(viewType)));
            return this;
        }

        public void RequestNavigate(string regionName, Uri source)
        {
            RequestNavigate(regionName, source.ToString(), r => { });
        }

        /// <summary>
        /// Navigates the region to the view named by <paramref name="source"/> (a relative Uri such as
        /// "MyRoutesView"): first a view in the region whose type name equals the target and that
        /// agrees to be the target, else the container's registration of object under that name.
        /// The active view (and its DataContext) gets OnNavigatedFrom and, when KeepAlive is false,
        /// leaves the region; the new view is activated and gets OnNavigatedTo.
        /// </summary>
        public void RequestNavigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            OnUiThread(() => Navigate(regionName, source, navigationCallback));
        }

        private void Navigate(string regionName, string source, Action<NavigationResult> navigationCallback)
        {
            var uri = new Uri(source, UriKind.RelativeOrAbsolute);
            var context = new NavigationContext(regionName, uri);
            try
            {
                string target = source.Split('?')[0].Trim('/');
                Region region = GetRegion(regionName);

                object view = region.Views.FirstOrDefault(v => v.GetType().Name == target
                    && NavigationAwareParts(v).All(n => n.IsNavigationTarget(context)));
                if (view == null)
                {
                    if (!_container.IsRegistered(typeof(object), target))
                        throw new InvalidOperationException("No view named '" + target + "' is registered for navigation.");
                    view = _container.Resolve<object>(target);
                }

                object previous = region.ActiveView;
                if (previous != null)
                {
                    foreach (var aware in NavigationAwareParts(previous))
                        aware.OnNavigatedFrom(context);
                }

                region.Activate(view);

                if (previous != null && !ReferenceEquals(previous, view) && !KeepAlive(previous))
                    region.Remove(previous);

                foreach (var aware in NavigationAwareParts(view))
                    aware.OnNavigatedTo(context);

                if (navigationCallback != null)
                    navigationCallback(new NavigationResult(context, true));
            }
            catch (Exception ex)
            {
                if (navigationCallback != null)
                    navigationCallback(new NavigationResult(context, false, ex));
            }
        }

        private static IEnumerable<INavigationAware> NavigationAwareParts(object view)
        {
            var aware = view as INavigationAware;
            if (aware != null)
                yield return aware;
            var element = view as FrameworkElement;
            if (element != null && !ReferenceEquals(element.DataContext, view) && element.DataContext is INavigationAware)
                yield return (INavigationAware)element.DataContext;
        }

        private static bool KeepAlive(object view)
        {
            var lifetime = view as IRegionMemberLifetime;
            if (lifetime == null)
            {
                var element = view as FrameworkElement;
                if (element != null)
                    lifetime = element.DataContext as IRegionMemberLifetime;
            }
            return lifetime == null || lifetime.KeepAlive;
        }

        private static void OnUiThread(Action action)
        {
            var dispatcher = Application.Current != null ? Application.Current.Dispatcher : null;
            if (dispatcher != null && !dispatcher.CheckAccess())
                dispatcher.Invoke(action);
            else
                action();
        }
    }

    /// <summary>
    /// Registers a view for navigation: object under the view's type name, as RequestNavigate
    /// resolves it.
    /// </summary>
    public static class UnityExtensions
    {
        public static IUnityContainer RegisterTypeForNavigation<T>(this IUnityContainer container)
        {
            return container.RegisterType(typeof(object), typeof(T), typeof(T).Name);
        }
    }
}
