/*
 * Exports a shared MEF module-init part. Initialize ignores the window handle and only sets
 * IsInitialized, and ValidateModule returns AntiTamper.Encrypt applied to the given string.
 */
using System;
using System.ComponentModel.Composition;
using GalveVik;
using VAIOTmToolkit.Utility;
using VAIOTmToolkit.Plugins;

namespace VAIOKTFgrApp
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        public void Initialize(IntPtr mainWindowHandle)
        {
            this.IsInitialized = true;
        }

        public bool IsInitialized { get; set; }

        public string ValidateModule(string validStr)
        {
            AntiTamper antiTamper = new AntiTamper();
            string strResult = antiTamper.Encrypt(validStr);
            return strResult;
        }
    }
}
