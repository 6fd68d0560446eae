using System;
using WelbeLio.Plugins;

namespace WelbeLio
{
    /// <summary>
    /// A breadcrumb entry: the title of a view and the plug-in to go back to.
    /// </summary>
    public class NavItem
    {
        public string ViewTitle { get; set; }

        public NavItem Parent { get; set; }

        public Lazy<IPlugin, IPluginMetadata> ParentPlugin { get; set; }
    }
}
