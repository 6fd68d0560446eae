using System;
using System.Collections.Generic;
using WelbeLio.App;
using WelbeLio.Plugins;

namespace WelbeLio.BaseClasses
{
    public static class NavigationManagerExtensions
    {
        /// <summary>
        /// The hub pages of the shell (the plug-ins exported in the hub form, by plug-in id and without
        /// a plug-in name), keyed by their menu resource key (PluginId).
        /// </summary>
        public static Dictionary<string, Lazy<IPlugin, IPluginMetadata>> GetHubPlugins(this INavigationManager navigationManager)
        {
            var hubs = new Dictionary<string, Lazy<IPlugin, IPluginMetadata>>();
            var bootstrapper = AppCore.ApplicationService as BaseBootstrapper;
            if (bootstrapper == null)
                return hubs;

            foreach (Lazy<IPlugin, IPluginMetadata> plugin in bootstrapper.GetManyExportsOf<IPlugin, IPluginMetadata>())
            {
                if (string.IsNullOrEmpty(plugin.Metadata.PluginName) && !string.IsNullOrEmpty(plugin.Metadata.PluginId) && !hubs.ContainsKey(plugin.Metadata.PluginId))
                    hubs.Add(plugin.Metadata.PluginId, plugin);
            }
            return hubs;
        }
    }
}
