using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using WelbeLio.Logger;
using WelbeLio.PubSub;

namespace WelbeLio.App
{
    /// <summary>
    /// Starts a WPF plug-in host: builds the MEF container, lets the host configure itself,
    /// lets the host check for other instances, registers the default services, shows the shell window and then
    /// loads the plug-ins. After the plug-ins are loaded the command line is published as a
    /// CommandLineParametersXME.
    /// </summary>
    public abstract class BaseBootstrapper : IApplicationService
    {
        private const string PLUGINS_LOADING = "PluginsLoading";

        private readonly AggregateCatalog _catalog = new AggregateCatalog();
        private ILogger _logger;
        private ModuleInitializer _moduleInitializer;

        protected BaseBootstrapper(string[] args)
        {
            CommandLineArguments = args;
            AppCore.PropertyBag[PLUGINS_LOADING] = new EventWaitHandle(true, EventResetMode.ManualReset);
        }

        protected string[] CommandLineArguments { get; set; }

        protected CompositionContainer Container { get; private set; }

        protected ILogger Logger
        {
            get
            {
                return _logger ?? (_logger = Container.GetExportedValue<ILogger>());
            }
        }

        public T GetInstanceOf<T>()
        {
            return Container.GetExportedValue<T>();
        }

        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName)
        {
            return Container.GetExport<T, TMetadata>(contractName);
        }

        public List<T> GetManyInstancesOf<T>()
        {
            return Container.GetExportedValues<T>().ToList();
        }

        public List<Lazy<T, TMetadata>> GetManyExportsOf<T, TMetadata>()
        {
            return Container.GetExports<T, TMetadata>().ToList();
        }

        public void Run()
        {
            AppCore.ApplicationService = this;
            if (AppCore.UIDispatcher == null)
            {
                AppCore.UIDispatcher = Dispatcher.CurrentDispatcher;
            }

            ConfigureDefaultCatalogs(_catalog);
            AppCore.StateManager = new WelbeLio.StateManager.StateManager();

            // The host process is set first: the default services start the host's WCF
            // endpoints, which read it. Other instances are checked before those endpoints open:
            // a second start forwards its command line and ends instead of opening the addresses
            // the running instance holds.
            ConfigureHost();

            if (!ValidateRunningHostProcesses())
            {
                ShutdownApplication();
                return;
            }

            ConfigureDefaultServices();

            ConfigureHostCatalogs(_catalog);

            // Created before any plug-in loads, so it is subscribed when PluginInitialization
            // publishes the "ModuleInitializer" message.
            _moduleInitializer = Container.GetExportedValue<ModuleInitializer>();

            Window shell = CreateShell();
            if (shell == null)
            {
                ShutdownApplication();
                return;
            }

            if (Application.Current != null)
            {
                Application.Current.MainWindow = shell;
            }

            shell.Show();

            var pluginsLoading = (EventWaitHandle)AppCore.PropertyBag[PLUGINS_LOADING];
            pluginsLoading.Reset();
            try
            {
                PluginInitialization(_catalog);
            }
            finally
            {
                pluginsLoading.Set();
            }

            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = CommandLineArguments });
        }

        protected void LoadPluginAspect(string path, string pluginName, AggregateCatalog aggregateCatalog)
        {
            try
            {
                Assembly assembly = Assembly.LoadFrom(path);
                aggregateCatalog.Catalogs.Add(new AssemblyCatalog(assembly));
                Logger.Log(string.Format("Loaded {0} of plugin {1}", Path.GetFileName(path), pluginName), Category.Debug, Priority.Low);
            }
            catch (ReflectionTypeLoadException ex)
            {
                Logger.Log(string.Format("Failed to load {0} of plugin {1}: {2}", path, pluginName, ex.Message), Category.Exception, Priority.High);
                foreach (Exception loaderException in ex.LoaderExceptions)
                {
                    Logger.Log(loaderException.Message, Category.Exception, Priority.High);
                }
            }
            catch (Exception ex)
            {
                Logger.Log(string.Format("Failed to load {0} of plugin {1}: {2}", path, pluginName, ex.Message), Category.Exception, Priority.High);
            }
        }

        protected virtual void ConfigureDefaultServices()
        {
            // Default services are registered only if no catalog provides them.
            if (!Container.GetExports<ILogger>().Any())
            {
                AttributedModelServices.ComposeExportedValue<ILogger>(Container, Container.GetExportedValue<BufferedLogger>());
            }
        }

        protected virtual bool ValidateRunningHostProcesses()
        {
            return true;
        }

        protected abstract void ConfigureHost();

        protected abstract void ConfigureHostCatalogs(AggregateCatalog aggregateCatalog);

        protected abstract Window CreateShell();

        /// <summary>
        /// Hosts override this to load their plug-ins into the catalog; the base only announces
        /// that loading is over, first to ModuleInitializer and then to every plug-in.
        /// </summary>
        protected virtual void PluginInitialization(AggregateCatalog aggregateCatalog)
        {
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { EventTarget = "ModuleInitializer", LoadEvent = true });
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME { LoadEvent = true, InitializedEvent = true });
        }

        private static void ShutdownApplication()
        {
            if (Application.Current != null)
            {
                Application.Current.Shutdown();
            }
        }

        private void ConfigureDefaultCatalogs(AggregateCatalog catalog)
        {
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(BaseBootstrapper).Assembly));
            catalog.Catalogs.Add(new AssemblyCatalog(typeof(AppCore).Assembly));

            Container = new CompositionContainer(catalog);
        }
    }
}
