#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.Plugins
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.Plugins
#else
namespace PELVOVANTmToolkit.Plugins
#endif
{
    /// <summary>
    /// A collector plug-in of a resident host: SaveData(true) at log-off, SaveData(false) on the
    /// host's save timer.
    /// </summary>
    public interface IPlugin
    {
        void SaveData(bool logoff);
    }
}
