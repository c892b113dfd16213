// Stand-in for Prism's region manager (Prism is not served here): a ContentControl whose
// RegionName has a registered view shows a new instance of that view, whichever of the two comes
// first. Registrations are shared by every RegionManager.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://prismlibrary.com/", "Prism.Regions")]

namespace Prism.Regions
{
    public interface IRegionManager
    {
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public class RegionManager : IRegionManager
    {
        private static readonly Dictionary<string, Type> views = new Dictionary<string, Type>();
        private static readonly Dictionary<string, ContentControl> hosts = new Dictionary<string, ContentControl>();

        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(null, OnRegionNameChanged));

        public static string GetRegionName(DependencyObject host) => (string)host.GetValue(RegionNameProperty);

        public static void SetRegionName(DependencyObject host, string regionName) => host.SetValue(RegionNameProperty, regionName);

        private static void OnRegionNameChanged(DependencyObject host, DependencyPropertyChangedEventArgs e)
        {
            string regionName = (string)e.NewValue;
            hosts[regionName] = (ContentControl)host;
            if (views.TryGetValue(regionName, out Type viewType))
            {
                ((ContentControl)host).Content = Activator.CreateInstance(viewType);
            }
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            views[regionName] = viewType;
            if (hosts.TryGetValue(regionName, out ContentControl host))
            {
                // The view is made with Activator.CreateInstance, so it needs a public
                // parameterless constructor, whereas Prism resolves registered views through its
                // dependency container, which can inject constructor arguments.
                host.Content = Activator.CreateInstance(viewType);
            }
            return this;
        }
    }
}
