/*
 * Exposes a shared MEF plugin that marks itself initialized when the host calls Initialize, and
 * answers validation requests by returning the given string run through AntiTamper.Encrypt.
 */
using System.ComponentModel.Composition;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;

namespace NorroVio
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VAIOKTCpuTempApp : IModuleInit
    {
        public bool IsInitialized { get; set; }

        public void Initialize(System.IntPtr mainWindowHandle)
        {
            // The window handle is ignored; only the flag changes.
            IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            var antitamper = new AntiTamper();
            // A new AntiTamper is made per call, and its output is returned unchanged.
            string resultValid = antitamper.Encrypt(validStr);
            return resultValid;
        }
    }
}
