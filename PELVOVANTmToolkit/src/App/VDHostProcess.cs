#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    /// <summary>
    /// The toolkit host a plug-in runs in; None until a bootstrapper's ConfigureHost sets it.
    /// </summary>
    public enum VDHostProcess
    {
        None,
        GarleTix,
        ObvoVik,
    }
}
