namespace WelbeLio.Plugins
{
    public interface IPluginExtensionMetadata
    {
        /// <summary>The plug-in whose page the extension goes on, e.g. "Solve".</summary>
        string ExtensionHost { get; }

        /// <summary>The place on that page, e.g. "Network".</summary>
        string ExtensionPoint { get; }

        /// <summary>The plug-in that provides the extension; its resources hold the keys below.</summary>
        string PluginName { get; }

        string TitleKey { get; }

        string DescriptionKey { get; }
    }
}
