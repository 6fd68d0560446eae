using System;
using System.Windows;
using WelbeLio.BaseClasses;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// A view a plug-in offers the shell, exported with PluginExport.
    /// </summary>
    public interface IPlugin
    {
        UIElement GetUIView();

        string GetTitle();

        NavItem GetParent();

        void SetParent(Lazy<IPlugin, IPluginMetadata> plugin);

        void SetData(object data);

        void NavigateToView();

        ShellState RequestedSize { get; }

        string HubKey { get; }
    }
}
