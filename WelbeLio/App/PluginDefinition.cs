namespace WelbeLio.App
{
    /// <summary>
    /// One plug-in listed in Features.xml: its name and the full paths of its business (BL) and
    /// presentation (PL) assemblies; a path is empty when the plug-in has no such part.
    /// </summary>
    public class PluginDefinition
    {
        public PluginDefinition(string pluginName, string fullNameBL, string fullNamePL)
        {
            PluginName = pluginName;
            FullNameBL = fullNameBL;
            FullNamePL = fullNamePL;
        }

        public string PluginName { get; private set; }

        public string FullNameBL { get; private set; }

        public string FullNamePL { get; private set; }
    }
}
