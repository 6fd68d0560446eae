namespace WelbeLio.Plugins
{
    /// <summary>
    /// Metadata of a HubItemExport.
    /// </summary>
    public interface IHubItemMetadata
    {
        string SecurityKey { get; }

        string HubItemTitleId { get; }

        string HubItemTextId { get; }

        int Order { get; }
    }
}
