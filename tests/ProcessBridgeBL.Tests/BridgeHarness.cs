/*
 * This harness composes only the ProcessBridge plug-in from the Plugins folder beside the running
 * assembly and initializes it. It also sets AppCore.HostProcess in ConfigureHost, so the bridge
 * runs as the chosen process. Both the tray side and the child's shell side of the bridge test are
 * built from it.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using Solution.Updater.Harness;
using WelbeLio.App;

namespace ProcessBridgeBL.Tests
{
    /// <summary>
    /// Composes ProcessBridgeBL the way the plug-in hosts do, as the given host process.
    /// </summary>
    public class BridgeHarness : MiteVelPluginHarness
    {
        /// <summary>
        /// The process identity the bridge runs as, applied in ConfigureHost.
        /// </summary>
        private readonly VCHostProcess _hostProcess;

        public BridgeHarness(VCHostProcess hostProcess)
        {
            _hostProcess = hostProcess;
        }

        public void Run()
        {
            HarnessStartInfo startInfo = new HarnessStartInfo
            {
                LogName = "ProcessBridgeTest.log",
                RootPluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"),
                InitializePlugins = true
            };
            startInfo.Plugins.Add(new SimplePluginDefinition("ProcessBridge", Aspect.BL));
            Run(startInfo);
        }

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = _hostProcess;
        }

        /// <summary>
        /// No catalogs are added here, so the plug-in definition is the only thing composed.
        /// </summary>
        protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
        {
        }
    }
}
