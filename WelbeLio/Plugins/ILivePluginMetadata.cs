namespace WelbeLio.Plugins
{
    /// <summary>
    /// Metadata of a LivePluginExport.
    /// </summary>
    public interface ILivePluginMetadata
    {
        string Key { get; }

        int Priority { get; }
    }
}
