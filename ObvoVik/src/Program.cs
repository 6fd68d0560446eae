/*
 * Starts the application. Main allows one instance per active console session, checks the
 * signature of the toolkit library next to the executable, then hands control to a bootstrapper.
 * The bootstrapper sets the host identity and supplies the hidden form as its shell. During plugin
 * setup it loads only plugins whose files exist and pass the signature check, then publishes two
 * load events in order.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using GarleTix.Utilities;
using ObvoVikToolkit.App;
using ObvoVikToolkit.PubSub;

namespace ObvoVik
{
    static class Program
    {
        [DllImport("Kernel32.dll", SetLastError = true)]
        public static extern UInt32 WTSGetActiveConsoleSessionId();

        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // The count includes this process when it runs in the console session, so a result of
            // 2 means another copy is already running there. A zero result, as when listing
            // processes fails, lets startup continue.
            if (IsProcessExistsInActiveSession() > 1)
            {
                Environment.Exit(0);
            }

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            string appDirectory = AppDomain.CurrentDomain.BaseDirectory;
            appDirectory = Path.Combine(appDirectory, "ObvoVikToolkit.dll");
            // Validate digitalsignature of vaiotmtoolkit.dll
            if (!ExtractHelper.VerifyDigitalSignature(appDirectory))
            {
                Environment.Exit(0);
            }
            var bootstrapper = new ObvoVikBootstrapper();
            bootstrapper.Run();
        }

        /// <summary>
        /// Counts running processes with this executable's name whose session matches the active
        /// console session. A process that throws while being inspected is skipped, and the count
        /// goes on.
        /// </summary>
        private static Int32 IsProcessExistsInActiveSession()
        {
            Int32 counter = 0;
            String processName = Process.GetCurrentProcess().ProcessName;
            UInt32 activeSessionId = WTSGetActiveConsoleSessionId();
            Process[] processList = null;
            // Process or Access denied
            try
            {
                processList = Process.GetProcessesByName(processName);
            }
            catch
            {
            }
            if (processList != null)
            {
                // Count instances of this process in the active console session
                foreach (Process proc in processList)
                {
                    try
                    {
                        string procName = proc.ProcessName;
                        procName = procName + ".exe";
                        if (procName.Equals(processName + ".exe") &&
                            proc.SessionId == activeSessionId)
                        {
                            counter++;
                        }
                    }
                    catch
                    {
                    }
                }
            }
            return counter;
        }
    }

    class ObvoVikBootstrapper : BaseBootstrapper
    {
        public ObvoVikBootstrapper()
        {
        }

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = VDHostProcess.ObvoVik;
        }

        protected override Form CreateShell()
        {
            return new ObvoVik_Form();
        }

        protected override void PluginInitialization(
            System.ComponentModel.Composition.Hosting.AggregateCatalog aggregateCatalog)
        {
            // Builds the plugin list; each entry's PluginName is used both as the file path to
            // check and as the name handed to LoadPluginAspect.
            var configManager = new PluginsLoader();
            configManager.PopulatePlugins();

            foreach (var plugin in configManager.Plugins)
            {
                if (IsAvailableAssembly(plugin.PluginName))
                {
                    LoadPluginAspect(plugin.PluginName, aggregateCatalog);
                }
            }

            // Tell the module to register itself
            var pluginLoadEvent = new PluginLoadXME
            {
                EventTarget = "ModuleInitializer",
                LoadEvent = true
            };
            // This is published before the initialized notice so that registration happens first.
            // The second event sets no EventTarget.
            CrossModuleCommunication<PluginLoadXME>.Publish(pluginLoadEvent);

            // Tell all modules they are initialized
            var moduleinitializedEvent = new PluginLoadXME
            {
                LoadEvent = true,
                InitializedEvent = true
            };
            CrossModuleCommunication<PluginLoadXME>.Publish(moduleinitializedEvent);
        }

        /// <summary>
        /// Returns true only for a path that exists and passes VerifyDigitalSignature. File.Exists
        /// resolves a relative path against the current working directory.
        /// </summary>
        protected bool IsAvailableAssembly(string pluginPath)
        {
            if (!File.Exists(pluginPath))
            {
                return false;
            }

            bool loadFlag = true;
            // VerifyDigitalSignature
            if (!ExtractHelper.VerifyDigitalSignature(pluginPath))
            {
                return false;
            }

            return loadFlag;
        }
    }
}
