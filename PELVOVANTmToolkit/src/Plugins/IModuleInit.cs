using System;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.Plugins
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.Plugins
#else
namespace PELVOVANTmToolkit.Plugins
#endif
{
    /// <summary>
    /// Start-up part of a plug-in, exported as IModuleInit. ValidateModule answers the host's
    /// anti-tamper challenge; Initialize gets the host form's window handle.
    /// </summary>
    public interface IModuleInit
    {
        bool IsInitialized { get; }

        void Initialize(IntPtr mainWindowHandle);

        string ValidateModule(string validStr);
    }
}
