namespace WelbeLio.Plugins
{
    /// <summary>
    /// Metadata of a LivePluginExport.
    /// </summary>
    public interface ILivePluginMetadata
    {
        int Priority { get; }
    }
}
