/*
 * Starts a plugin harness with the metrics plugin from a folder next to the executable. Once the
 * harness is up, it takes the shared logger and logs the product version. It stops if the EULA is
 * not accepted; otherwise it runs an update only when the update configuration says the time has
 * come. Both exit paths after the harness starts wait for metrics to complete.
 */
namespace Solution.Updater
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Reflection;
    using Harness;
    using Properties;
    using Solution.Types.Logger;
    using Solution.ServiceCore.LogEntries;
    using WelbeLio.Logger;
    using MiteVel.Utilities.VCUtilities;

    class Program
    {
        private readonly VCAppHarness _harness = new VCAppHarness();
        /// <summary>
        /// Static so Main's catch can reach it; it stays null until Run assigns it, so exceptions
        /// thrown before that go unlogged.
        /// </summary>
        private static LoggerEx _logger;

        static void Main(string[] args)
        {
            try
            {
                var updater = new Program();
                updater.Run(args);
            }
            catch( Exception ex )
            {
                // A failure while logging is swallowed so nothing escapes Main.
                try
                {
                    if (_logger != null)
                    {
                        _logger.Error(ex);
                    }
                }
                catch { }
            }
        }

        public void Run(string[] args)
        {
            var appAssembly = Assembly.GetExecutingAssembly();

            // False only when no plugin folder path can be built; Run then does nothing at all.
            bool bPluginsLoaded = InitializeHarness();
            if (bPluginsLoaded)
            {
                _logger = LoggerEx.Instance;

                var fvi = FileVersionInfo.GetVersionInfo(appAssembly.Location);
                _logger.Info("MiteVel Solution Updater ver {0}", fvi.ProductVersion);

                //Check for EULA before running
                if (!VCCommonFunc.IsEUALAccepted())
                {
                    _logger.Info("EULA not accepted {0}", fvi.ProductVersion);
                    TerraIMetricEntry.WaitTillMetricsComplete();
                    return;
                }

                // Use args if it is requested at launch.
                var serviceUrl = args.Length > 0 ? args[0] : string.Empty;

                // Don't do anything if the date has not passed.
                if (new UpdateConfigMgr() { Logger = _logger }.IsDatetimeToUpdate())
                {
                    // ServiceURL is the first argument, or the empty string when none is given;
                    // further arguments are ignored.
                    var updater = new SolutionUpdater()
                    {
                        Logger = _logger,
                        ServiceURL = serviceUrl
                    };
                    updater.Update();
                }

                TerraIMetricEntry.WaitTillMetricsComplete();
            }
        }

        private bool InitializeHarness()
        {
            var pluginsLoaded = false;

            string pluginFolder = GetPluginFolder();
            if (pluginFolder != null)
            {
                var startInfo = new HarnessStartInfo()
                {
                    LogName = "MiteVel.Solution.Updater.log",
                    RootPluginFolder = GetPluginFolder()
                };

                // The metrics plugin is the only plugin registered, and its name comes from
                // settings.
                startInfo.Plugins.Add(new SimplePluginDefinition(Settings.Default.MetricsPluginName, Aspect.BL));

                _harness.Run(startInfo);
                // Reached only if the harness's Run returns without throwing; an exception there
                // propagates to Main while the logger is still null.
                pluginsLoaded = true;
            }

            return pluginsLoaded;
        }

        private static string GetPluginFolder()
        {
            // Get the directory of the current executable.
            var executableLocation = Path.GetDirectoryName(Assembly.GetAssembly(typeof(Program)).Location);
            string pluginFolder = null;

            // GetDirectoryName returns null for a root path, so this method can return null.
            if (executableLocation != null)
            {
                // Append path to the plugins folder
                pluginFolder = Path.Combine(executableLocation, Settings.Default.PluginFolder);
            }

            return pluginFolder;
        }
    }
}
