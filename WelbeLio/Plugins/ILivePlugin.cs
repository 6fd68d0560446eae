namespace WelbeLio.Plugins
{
    /// <summary>
    /// A live tile, exported with LivePluginExport.
    /// </summary>
    public interface ILivePlugin
    {
        void Refresh();
    }
}
