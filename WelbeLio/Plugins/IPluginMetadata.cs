namespace WelbeLio.Plugins
{
    /// <summary>
    /// Metadata of a PluginExport.
    /// </summary>
    public interface IPluginMetadata
    {
        string PluginName { get; }

        string PluginId { get; }

        int PluginOrder { get; }
    }
}
