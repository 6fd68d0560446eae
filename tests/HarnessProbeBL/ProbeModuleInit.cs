// A plug-in for the harness test: records the PluginLoadXME messages it receives.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace HarnessProbeBL
{
    /// <summary>
    /// Shared creation gives every importer in the container the same instance.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ProbeModuleInit : IModuleInit
    {
        public bool IsInitialized { get; private set; }

        public void ConfigureLocalization()
        {
        }

        public void Initialize()
        {
            IsInitialized = true;
            var received = new List<PluginLoadXME>();
            // The list is put in the property bag under HarnessProbe.Received before subscribing,
            // so a test can read every PluginLoadXME that arrived.
            AppCore.PropertyBag["HarnessProbe.Received"] = received;
            CrossModuleCommunication<PluginLoadXME>.Subscribe(received.Add, DispatchThread.PublisherThread);
        }
    }
}
