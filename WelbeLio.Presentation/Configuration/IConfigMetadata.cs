namespace WelbeLio.Configuration
{
    /// <summary>
    /// Metadata of a ConfigExport.
    /// </summary>
    public interface IConfigMetadata
    {
        string TitleId { get; }

        string MenuTextId { get; }

        string PluginName { get; }

        int Order { get; }

        string ParentMenuId { get; }

        string SecurityKey { get; }
    }
}
