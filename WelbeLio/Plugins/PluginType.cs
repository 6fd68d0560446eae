namespace WelbeLio.Plugins
{
    /// <summary>
    /// The kind of view a plug-in export provides to the shell.
    /// </summary>
    public enum PluginType
    {
        Primary,
        Page,
        View,
        SubView,
        CommonView,
        Screen,
        Content,
        Full,
        UIElement
    }
}
