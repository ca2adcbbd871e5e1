// Stand-in for Prism.Regions (Prism is not served here): only what TouchRecorder and its start
// call. A region is a ContentControl named by the attached RegionName; navigation shows a view
// there, reusing a kept view whose view model says it is the target.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public class NavigationParameters
    {
        private readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public NavigationParameters()
        {
        }

        /// <summary>
        /// Parses "key=value" pairs joined by '&amp;'.
        /// </summary>
        public NavigationParameters(string query)
        {
            foreach (var pair in query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var parts = pair.Split(new[] { '=' }, 2);
                _values[Uri.UnescapeDataString(parts[0])] = parts.Length > 1 ? Uri.UnescapeDataString(parts[1]) : null;
            }
        }

        /// <summary>
        /// The value of the key, or null when it is absent.
        /// </summary>
        public object this[string key]
        {
            get { return _values.TryGetValue(key, out var value) ? value : null; }
        }
    }

    public class NavigationContext
    {
        public NavigationContext(NavigationParameters parameters)
        {
            Parameters = parameters ?? new NavigationParameters();
        }

        public NavigationParameters Parameters { get; private set; }
    }

    public interface INavigationAware
    {
        void OnNavigatedTo(NavigationContext navigationContext);
        bool IsNavigationTarget(NavigationContext navigationContext);
        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionManager
    {
        void RequestNavigate(string regionName, string source);
        void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters);
    }

    public class RegionManager : IRegionManager
    {
        public static readonly DependencyProperty RegionNameProperty =
            DependencyProperty.RegisterAttached("RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static readonly DependencyProperty RegionManagerProperty =
            DependencyProperty.RegisterAttached("RegionManager", typeof(IRegionManager), typeof(RegionManager), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        public static string GetRegionName(DependencyObject element) => (string)element.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject element, string value) => element.SetValue(RegionNameProperty, value);

        public static IRegionManager GetRegionManager(DependencyObject element) => (IRegionManager)element.GetValue(RegionManagerProperty);

        public static void SetRegionManager(DependencyObject element, IRegionManager value) => element.SetValue(RegionManagerProperty, value);

        // The controls named as regions in XAML, by region name.
        private static readonly Dictionary<string, ContentControl> _regionHosts = new Dictionary<string, ContentControl>();

        private static void OnRegionNameChanged(DependencyObject element, DependencyPropertyChangedEventArgs e)
        {
            // The hosts are static and keyed by region name alone, so every manager in this stub
            // shares them and a later control with the same name replaces an earlier one. In
            // Prism, each region manager keeps its own collection of regions.
            _regionHosts[(string)e.NewValue] = (ContentControl)element;
        }

        private readonly Dictionary<string, Func<FrameworkElement>> _viewFactories = new Dictionary<string, Func<FrameworkElement>>();
        private readonly Dictionary<string, List<FrameworkElement>> _keptViews = new Dictionary<string, List<FrameworkElement>>();

        /// <summary>
        /// Registers a view for navigation under its type name.
        /// </summary>
        public void RegisterForNavigation<TView>() where TView : FrameworkElement, new()
        {
            _viewFactories[typeof(TView).Name] = () => new TView();
        }

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, source, new NavigationParameters());
        }

        public void RequestNavigate(string regionName, string source, NavigationParameters navigationParameters)
        {
            // A region name that was never set throws KeyNotFoundException in this stub. Prism's
            // RequestNavigate does not throw for an unknown region; it reports the navigation as
            // failed.
            var host = _regionHosts[regionName];
            var context = new NavigationContext(navigationParameters);
            if (!_keptViews.TryGetValue(regionName, out var views))
            {
                _keptViews[regionName] = views = new List<FrameworkElement>();
            }

            var view = views.FirstOrDefault(v => v.GetType().Name == source
                && (!(v.DataContext is INavigationAware target) || target.IsNavigationTarget(context)));
            if (view == null)
            {
                view = _viewFactories[source]();
                views.Add(view);
            }

            if (host.Content is FrameworkElement current && current.DataContext is INavigationAware left)
            {
                left.OnNavigatedFrom(context);
            }
            host.Content = view;
            if (view.DataContext is INavigationAware shown)
            {
                shown.OnNavigatedTo(context);
            }
        }
    }
}
