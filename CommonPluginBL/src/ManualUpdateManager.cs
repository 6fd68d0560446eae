using System;
using System.ComponentModel.Composition;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;

namespace CommonPluginBL
{
    /// <summary>
    /// Implementation of <see cref="IManualUpdateManager"/>: the update agent is preinstalled when
    /// the MiteVelUpdate option PreInstall reads "true", and a manual-update version exists when
    /// the registry records the version of the manual update's package (Option category), as
    /// HttpUpdate does after an update.
    /// </summary>
    [Export(typeof(IManualUpdateManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ManualUpdateManager : IManualUpdateManager
    {
        public bool IsPreinstall()
        {
            IConfigManager configManager = AppCore.ApplicationService.GetInstanceOf<IConfigManager>();
            return configManager != null
                && string.Equals(configManager.GetConfig("MiteVelUpdate", "PreInstall", null), "true", StringComparison.OrdinalIgnoreCase);
        }

        public bool IsManualVersionExist()
        {
            return !string.IsNullOrEmpty(VCCommonFunc.GetRegistryValue(PatchCategory.Option + "Version"));
        }
    }
}
