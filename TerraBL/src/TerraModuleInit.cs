/*
 * Exported as the shared module initializer; Initialize only marks the module initialized and not
 * a published install, and ConfigureLocalization does nothing.
 */
using System.ComponentModel.Composition;
using WelbeLio.Plugins;

namespace TerraBL
{
    [Export(typeof (IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TerraModuleInit : IModuleInit
    {
        public bool IsInitialized { get; set; }
        public bool IsPublishedInstall { get; set; }

        public void Initialize()
        {
            this.IsInitialized = true;
            this.IsPublishedInstall = false;
        }

        public void ConfigureLocalization()
        {
        }
    }
}
