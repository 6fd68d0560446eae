namespace WelbeLio.HelpMenu
{
    /// <summary>
    /// Metadata of a HelpMenuExport.
    /// </summary>
    public interface IHelpMenuMetadata
    {
        string PluginName { get; }

        string MenuTextId { get; }

        int Order { get; }
    }
}
