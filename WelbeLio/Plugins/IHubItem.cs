namespace WelbeLio.Plugins
{
    /// <summary>
    /// A tile on a hub page, exported with HubItemExport.
    /// </summary>
    public interface IHubItem
    {
    }
}
