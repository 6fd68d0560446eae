#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.PubSub
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.PubSub
#else
namespace PELVOVANTmToolkit.PubSub
#endif
{
    /// <summary>
    /// Published twice by a bootstrapper once the plug-ins are in the catalog: first aimed at
    /// "ModuleInitializer" with LoadEvent, then with InitializedEvent set as well.
    /// </summary>
    public class PluginLoadXME
    {
        public string EventTarget { get; set; }

        public bool LoadEvent { get; set; }

        public bool InitializedEvent { get; set; }
    }
}
