namespace WelbeLio.Plugins
{
    /// <summary>
    /// Metadata of a PluginExport.
    /// </summary>
    public interface IPluginMetadata
    {
        string PluginName { get; }

        string PluginId { get; }

        string PluginDescription { get; }

        PluginType PluginType { get; }

        string PluginCategory { get; }

        int PluginOrder { get; }

        string PluginSecurityKey { get; }

        string PluginGroup { get; }

        string PluginReadmeTextId { get; }
    }
}
