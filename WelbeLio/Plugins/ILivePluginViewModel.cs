namespace WelbeLio.Plugins
{
    /// <summary>
    /// The view model behind a live tile.
    /// </summary>
    public interface ILivePluginViewModel
    {
    }
}
