// Stand-in for the Prism library, written from the repo's callers: regions (Prism.Regions).
// A ContentControl marked with RegionManager.RegionName shows the view registered with its
// region, or the one navigated to; a navigation asked before the host exists waits for it.
using System.Windows;
using System.Windows.Controls;
using Prism.Ioc;
using Prism.Navigation;

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
        void RequestNavigate(string regionName, string source);
    }

    public static class RegionManagerExtensions
    {
        public static IRegionManager RegisterViewWithRegion<TView>(this IRegionManager regionManager, string regionName)
            => regionManager.RegisterViewWithRegion(regionName, typeof(TView));
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty = DependencyProperty.RegisterAttached(
            "RegionManager", typeof(IRegionManager), typeof(RegionManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string? GetRegionName(DependencyObject element) => (string?)element.GetValue(RegionNameProperty);
        public static void SetRegionName(DependencyObject element, string? value) => element.SetValue(RegionNameProperty, value);
        public static IRegionManager? GetRegionManager(DependencyObject element) => (IRegionManager?)element.GetValue(RegionManagerProperty);
        public static void SetRegionManager(DependencyObject element, IRegionManager? value) => element.SetValue(RegionManagerProperty, value);

        private static void OnRegionNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only a ContentControl becomes a host here; Prism also adapts ItemsControl and
            // Selector hosts, which this stub ignores.
            if (e.NewValue is not string name || d is not ContentControl host) return;
            var manager = GetRegionManager(host) ?? ContainerLocator.Current?.Resolve(typeof(IRegionManager));
            (manager as RegionManager)?.AddHost(name, host);
        }

        private sealed class Region
        {
            public object? Host;
            public string? PendingSource;
            public readonly List<Type> ViewTypes = new();
            public readonly Dictionary<Type, object> Views = new();
        }

        private readonly Dictionary<string, Region> _regions = new();
        private readonly IContainerProvider _container;

        public RegionManager(IContainerProvider container) => _container = container;

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            var region = Get(regionName);
            lock (region) region.ViewTypes.Add(viewType);
            if (region.Host != null) Show(region, viewType, true);
            return this;
        }

        /// <summary>Shows the view registered for navigation under the source name; unknown names are ignored.</summary>
        public void RequestNavigate(string regionName, string source)
        {
            var region = Get(regionName);
            lock (region)
            {
                // Prism fails a navigation to a region not yet created; this stub keeps only the
                // last source asked and replays it in AddHost.
                if (region.Host == null)
                {
                    region.PendingSource = source;
                    return;
                }
            }
            if (ViewRegistry.Navigation.TryGetValue(source, out var viewType)) Show(region, viewType, false);
        }

        /// <summary>Takes the host of the region: the navigation asked for it, else its first registered view.</summary>
        internal void AddHost(string regionName, object host)
        {
            var region = Get(regionName);
            string? pending;
            Type? first;
            lock (region)
            {
                // A second host with the same name takes the region over, where Prism rejects a
                // duplicate region name.
                region.Host = host;
                region.Views.Clear();
                pending = region.PendingSource;
                region.PendingSource = null;
                first = region.ViewTypes.FirstOrDefault();
            }
            if (pending != null) RequestNavigate(regionName, pending);
            if (first != null) Show(region, first, true);
        }

        private Region Get(string regionName)
        {
            lock (_regions)
            {
                if (!_regions.TryGetValue(regionName, out var region)) _regions[regionName] = region = new Region();
                return region;
            }
        }

        /// <summary>Puts the region's view of that type (built once per host) into the host.</summary>
        private void Show(Region region, Type viewType, bool onlyIfEmpty)
        {
            var host = (ContentControl)region.Host!;
            host.Dispatcher.Invoke(() =>
            {
                if (onlyIfEmpty && host.Content != null) return;
                // Prism calls INavigationAware and IConfirmNavigationRequest on navigation; this
                // stub never does, and always reuses the view built before for that type.
                if (!region.Views.TryGetValue(viewType, out var view)) region.Views[viewType] = view = _container.Resolve(viewType);
                host.Content = view;
            });
        }
    }
}
