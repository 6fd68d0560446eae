/*
 * Exposes a shared MEF part for the IModuleInit contract. Initialize only sets IsInitialized.
 * ValidateModule returns whatever AntiTamper.Encrypt yields for the given string.
 */
using System.ComponentModel.Composition;

using VAIOTmToolkit.Plugins;
using VAIOTmToolkit.Utility;

namespace IxtaRo
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        #region IModuleInit members

        public void Initialize(System.IntPtr mainWindowHandle)
        {
            this.IsInitialized = true;
        }

        public string ValidateModule(string validStr)
        {
            AntiTamper at = new AntiTamper();

            string md5Str = at.Encrypt(validStr);

            return md5Str;
        }

        public bool IsInitialized { get; set; }

        #endregion
    }
}
