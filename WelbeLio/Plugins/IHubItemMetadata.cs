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

        string GroupName { get; }

        int Order { get; }
    }
}
