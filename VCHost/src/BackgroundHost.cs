using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Reflection;
using System.Threading;
using Solution.Updater.Harness;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using WelbeLio.WcfLocalization;

namespace VCHost
{
    /// <summary>
    /// A background plug-in host: it loads every BL plug-in listed in Features.xml through the
    /// headless harness (each module's init decides by AppCore.HostProcess what it does in this
    /// process), hands the command line to the modules and keeps running until /haltall sets its
    /// halt event.
    /// </summary>
    public class BackgroundHost : MiteVelPluginHarness
    {
        private readonly VCHostProcess _process;

        private BackgroundHost(VCHostProcess process)
        {
            _process = process;
        }

        public static int Run(VCHostProcess process, string name, string[] args)
        {
            bool created;
            using (var haltEvent = new EventWaitHandle(false, EventResetMode.ManualReset, @"Global\" + name + "_Halt_Event", out created))
            {
                if (args.Length > 0 && args[0].ToLowerInvariant().Equals("/haltall"))
                {
                    if (!created)
                    {
                        haltEvent.Set();
                    }
                    return 0;
                }

                var host = new BackgroundHost(process);
                host.Run(new HarnessStartInfo
                {
                    LogName = name + ".log",
                    RootPluginFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Plugins"),
                    InitializePlugins = true
                });

                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = args });

                haltEvent.WaitOne();
                host.Shutdown();
            }
            return 0;
        }

        protected override void ConfigureHost()
        {
            AppCore.HostProcess = _process;
        }

        protected override void ConfigureHostCatalogs(AggregateCatalog catalog)
        {
            FeaturesLoader loader = new FeaturesLoader(GetInstanceOf<BufferedLogger>());
            loader.PopulatePlugins();
            foreach (PluginDefinition plugin in loader.Plugins)
            {
                // The harness looks for <name>BL.dll under the plug-in folder; a BL assembly named
                // otherwise joins the catalog directly.
                string file = Path.GetFileNameWithoutExtension(plugin.FullNameBL);
                if (file.EndsWith("BL"))
                {
                    StartInfo.Plugins.Add(new SimplePluginDefinition(file.Substring(0, file.Length - 2), Aspect.BL));
                }
                else if (File.Exists(plugin.FullNameBL))
                {
                    catalog.Catalogs.Add(new AssemblyCatalog(Assembly.LoadFrom(plugin.FullNameBL)));
                }
            }
        }

        protected override void ConfigureDefaultServices()
        {
            base.ConfigureDefaultServices();
            GetInstanceOf<ILogger>().SetLogName(StartInfo.LogName);

            // The agent answers its culture and region, the admin host takes the user's UI culture.
            if (_process == VCHostProcess.VCAgent)
            {
                var localizationHost = new LocalizationVCAgentHost();
                localizationHost.Open();
                AppCore.WcfHosts.RegisterHost("LocalizationVCAgent", localizationHost);
            }
            else if (_process == VCHostProcess.VCAdmin)
            {
                var localizationHost = new LocalizationVCAdminHost();
                localizationHost.Open();
                AppCore.WcfHosts.RegisterHost("LocalizationVCAdmin", localizationHost);
            }
        }
    }
}
