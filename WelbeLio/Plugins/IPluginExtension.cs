namespace WelbeLio.Plugins
{
    /// <summary>
    /// A part one plug-in adds to another's page, such as an extra troubleshooter topic.
    /// </summary>
    public interface IPluginExtension
    {
        void NavigateToContent();
    }
}
