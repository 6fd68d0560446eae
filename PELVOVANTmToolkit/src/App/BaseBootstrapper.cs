using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Windows.Forms;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    using Plugins;
    using PubSub;
    using Utility;

    /// <summary>
    /// Start-up of a toolkit host: ConfigureHost, the MEF container (AppCore.ApplicationService),
    /// the shell form, then PluginInitialization when the shell loads, inside the message loop.
    /// On the PluginLoadXME aimed at "ModuleInitializer" every IModuleInit is challenged with a
    /// random string; only a module whose ValidateModule answer equals AntiTamper.Encrypt of it is
    /// initialized with the shell's window handle.
    /// </summary>
    public abstract class BaseBootstrapper
    {
        private const string MODULE_INITIALIZER = "ModuleInitializer";

        private AggregateCatalog _aggregateCatalog;
        private Form _shell;

        protected BaseBootstrapper()
        {
        }

        public void Run()
        {
            ConfigureHost();

            _aggregateCatalog = new AggregateCatalog();
            CompositionContainer container = new CompositionContainer(_aggregateCatalog, true);
            AppCore.ApplicationService = new ApplicationService(container);
            CrossModuleCommunication<PluginLoadXME>.Subscribe(InitializeModules, DispatchThread.CurrentThread);

            _shell = CreateShell();
            _shell.Load += Shell_Load;
            Application.Run(_shell);
        }

        protected virtual void ConfigureHost()
        {
        }

        protected abstract Form CreateShell();

        protected virtual void PluginInitialization(AggregateCatalog aggregateCatalog)
        {
        }

        /// <summary>
        /// Adds the assembly's parts to the catalog; an assembly that cannot be loaded is skipped.
        /// </summary>
        protected void LoadPluginAspect(string pluginPath, AggregateCatalog aggregateCatalog)
        {
            try
            {
                aggregateCatalog.Catalogs.Add(new AssemblyCatalog(Assembly.LoadFrom(pluginPath)));
            }
            catch
            {
            }
        }

        private void Shell_Load(object sender, EventArgs e)
        {
            PluginInitialization(_aggregateCatalog);
        }

        private void InitializeModules(PluginLoadXME pluginLoad)
        {
            if (pluginLoad.EventTarget != MODULE_INITIALIZER || !pluginLoad.LoadEvent)
                return;

            AntiTamper antiTamper = new AntiTamper();
            foreach (IModuleInit module in AppCore.ApplicationService.GetManyInstancesOf<IModuleInit>())
            {
                if (module.IsInitialized)
                    continue;

                string challenge = Guid.NewGuid().ToString("N");
                if (module.ValidateModule(challenge) == antiTamper.Encrypt(challenge))
                {
                    module.Initialize(_shell.Handle);
                }
            }
        }
    }
}
