namespace WelbeLio.Plugins
{
    /// <summary>
    /// A tile on a hub page, exported with HubItemExport; choosing it opens its content.
    /// </summary>
    public interface IHubItem
    {
        void NavigateToContent();
    }
}
