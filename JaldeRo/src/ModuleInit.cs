using System;
using PELVOVANTmToolkit.Plugins;
using PELVOVANTmToolkit.Utility;
using System.ComponentModel.Composition;

namespace JaldeRo
{
    /// <summary>
    /// Import the CoreManager class for updating the module itself
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class ModuleInit : IModuleInit
    {
        /// <summary>
        /// Initializes the specified main window handle.
        /// </summary>
        /// <param name="mainWindowHandle">The main window handle.</param>
        public void Initialize(IntPtr mainWindowHandle)
        {
            // Only the flag is set; the window handle is not stored or used.
            IsInitialized = true;
        }

        /// <summary>
        /// Validates the module.
        /// </summary>
        /// <param name="validStr">The valid string.</param>
        /// <returns>System.String.</returns>
        public string ValidateModule(string validStr)
        {
            //Begin: Check whether moudle has been tempered 
            AntiTamper antiTamper = new AntiTamper();
            // The caller's string is passed to AntiTamper.Encrypt and its result is returned as
            // is; the caller compares it to its own expected value, so the encryption must match
            // on both sides.
            string validString = antiTamper.Encrypt(validStr);
            return validString;
            //End
        }

        /// <summary>
        /// Starts false until Initialize runs.
        /// </summary>
        public bool IsInitialized { set; get; }
    }
     
}
