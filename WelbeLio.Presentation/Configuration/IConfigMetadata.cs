namespace WelbeLio.Configuration
{
    /// <summary>
    /// Metadata of a ConfigExport.
    /// </summary>
    public interface IConfigMetadata
    {
        string MenuTextId { get; }

        string PluginName { get; }

        int Order { get; }
    }
}
