/*
 * Initializes the loaded plug-ins' IModuleInit parts when the bootstrapper's load message reaches
 * it. The constructor subscribes to PluginLoadXME, and a message aimed at "ModuleInitializer"
 * passes the current imports to Initialize. Initialize configures localization and then
 * initializes each module under a lock, keeping a set of the instances already run.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace WelbeLio.App
{
    /// <summary>
    /// Runs the IModuleInit parts of the loaded plug-ins. The bootstrapper triggers it with the
    /// PluginLoadXME aimed at "ModuleInitializer". Each module is initialized once, whether or not
    /// it reports IsInitialized.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInitializer
    {
        [ImportMany(AllowRecomposition = true)]
        private IEnumerable<Lazy<IModuleInit>> _modules = Enumerable.Empty<Lazy<IModuleInit>>();

        private readonly object _sync = new object();
        private readonly HashSet<IModuleInit> _initialized = new HashSet<IModuleInit>();

        public ModuleInitializer()
        {
            // PublisherThread runs the handler synchronously, so the bootstrapper's Publish
            // returns only after every module has been initialized.
            CrossModuleCommunication<PluginLoadXME>.Subscribe(OnPluginLoad, DispatchThread.PublisherThread);
        }

        public void Initialize(IEnumerable<Lazy<IModuleInit>> modules)
        {
            lock (_sync)
            {
                foreach (Lazy<IModuleInit> module in modules)
                {
                    IModuleInit moduleInit = module.Value;
                    // Add returns false for an instance already run, so a repeated load message
                    // skips it.
                    if (!_initialized.Add(moduleInit))
                        continue;

                    moduleInit.ConfigureLocalization();
                    moduleInit.Initialize();
                }
            }
        }

        private void OnPluginLoad(PluginLoadXME xme)
        {
            if (xme.EventTarget == "ModuleInitializer" && xme.LoadEvent)
            {
                // ToList copies the imports as they stand when the message arrives.
                Initialize(_modules.ToList());
            }
        }
    }
}
