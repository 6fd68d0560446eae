/*
 * Runs the plug-in harness through a subclass set up for the platform-service host. It adds no
 * host catalogs and names the logger from the start info once the default services exist. One test
 * loads HarnessProbe from the Plugins folder with initialization on, then reads the load messages
 * kept in AppCore's property bag. The other lists a BL file that is not an assembly and checks
 * that the PluginsLoading handle is still set. Every run ends with Shutdown in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Threading;
using Solution.Updater.Harness;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WelbeLio.App.Tests
{
    public class PluginHarnessTests
    {
        // Set up as 047's VCAppHarness sets up the updater.
        private class UpdaterHarness : MiteVelPluginHarness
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
                // The logger is fetched from AppCore.ApplicationService, so the base services must
                // be configured before it is named.
                base.ConfigureDefaultServices();
                AppCore.ApplicationService.GetInstanceOf<ILogger>().SetLogName(StartInfo.LogName);
            }
        }

        [Fact]
        public void Harness_composes_plugin_from_folder_initializes_it_and_publishes_both_load_messages()
        {
            var startInfo = new HarnessStartInfo
            {
                LogName = "HarnessTest.log",
                RootPluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"),
                InitializePlugins = true
            };
            startInfo.Plugins.Add(new SimplePluginDefinition("HarnessProbe", Aspect.BL));

            var harness = new UpdaterHarness();
            try
            {
                harness.Run(startInfo);

                // The list under this key is read as the load messages in arrival order: first
                // loaded but not initialized, then both loaded and initialized.
                var received = (List<PluginLoadXME>)AppCore.PropertyBag["HarnessProbe.Received"];
                Assert.Equal(2, received.Count);
                Assert.Equal("ModuleInitializer", received[0].EventTarget);
                Assert.True(received[0].LoadEvent);
                Assert.False(received[0].InitializedEvent);
                Assert.True(received[1].LoadEvent);
                Assert.True(received[1].InitializedEvent);

                Assert.Equal(VCHostProcess.VCPlatformService, AppCore.HostProcess);
                // WaitOne(0) tests the handle without blocking; true means plug-in loading has
                // signalled that it ended.
                Assert.True(((EventWaitHandle)AppCore.PropertyBag["PluginsLoading"]).WaitOne(0));
                Assert.NotNull(AppCore.StateManager);
            }
            finally
            {
                harness.Shutdown();
            }
        }

        // A listed plug-in that is not an assembly: loading ends anyway, so waiters are released.
        [Fact]
        public void Harness_sets_plugins_loading_handle_when_a_plugin_dll_is_not_an_assembly()
        {
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            // Eight arbitrary bytes under a BL-style name, so the harness tries to load the file
            // as an assembly and fails.
            File.WriteAllBytes(Path.Combine(folder, "JunkBL.dll"), new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
            var startInfo = new HarnessStartInfo { LogName = "HarnessTest.log", RootPluginFolder = folder };
            startInfo.Plugins.Add(new SimplePluginDefinition("Junk", Aspect.BL));

            var harness = new UpdaterHarness();
            try
            {
                harness.Run(startInfo);

                Assert.True(((EventWaitHandle)AppCore.PropertyBag["PluginsLoading"]).WaitOne(0));
            }
            finally
            {
                harness.Shutdown();
                // The temp folder is deleted only after Shutdown, so the harness is finished with
                // the file first.
                Directory.Delete(folder, true);
            }
        }
    }
}
