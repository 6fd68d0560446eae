/*
 * Adapts the plugin harness base to this host. It marks the process as the platform service, adds
 * no catalogs, and sets the logger name from StartInfo after the base default services are
 * configured.
 */
using System.ComponentModel.Composition.Hosting;
using Solution.Updater.Harness;
using WelbeLio.App;
using WelbeLio.Logger;

namespace Solution.Updater
{
    public class VCAppHarness : MiteVelPluginHarness
    {
        protected override void ConfigureHost()
        {
            AppCore.HostProcess = VCHostProcess.VCPlatformService;
        }

        protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
        {
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();
            AppCore.ApplicationService.GetInstanceOf<ILogger>().SetLogName(StartInfo.LogName);
        }
   }
}
