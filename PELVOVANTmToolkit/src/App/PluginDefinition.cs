#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    /// <summary>
    /// One plug-in listed in Plugins.xml; PluginName is the full path of its assembly.
    /// </summary>
    public class PluginDefinition
    {
        public PluginDefinition(string pluginName)
        {
            PluginName = pluginName;
        }

        public string PluginName { get; private set; }
    }
}
