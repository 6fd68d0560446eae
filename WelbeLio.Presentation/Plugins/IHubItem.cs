using System.Windows;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// A tile on a hub page, exported with HubItemExport; the hub shows its visual (none hides the
    /// tile), and choosing it opens its content.
    /// </summary>
    public interface IHubItem
    {
        UIElement GetHubItemVisual();

        void NavigateToContent();
    }
}
