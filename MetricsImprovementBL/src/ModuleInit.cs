/*
 * Readies the metrics module: it flags itself initialized but unpublished, and only in the agent
 * service process opens the metrics WCF host and registers it as "MetricsImprovement", which the
 * upload proxy in other processes connects to. It then subscribes asynchronously to plugin-load
 * messages, with an empty handler.
 */
namespace MetricsImprovementBL
{
    using System.ComponentModel.Composition;
    using WelbeLio.App;
    using WelbeLio.Plugins;
    using WelbeLio.PubSub;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class ModuleInit : IModuleInit
    {
        public bool IsInitialized { get; set; }

        public bool IsPublished { get; set; }

        public void Initialize()
        {
            this.IsInitialized = true;
            this.IsPublished = false;

            if (AppCore.HostProcess == VCHostProcess.VCAgentService)
            {
                MetricsWCF.MetricsHost metricsHost = new MetricsWCF.MetricsHost();
                // If Open throws, the exception leaves Initialize before the host is registered
                // and before the subscription is made.
                metricsHost.Open();
                AppCore.WcfHosts.RegisterHost("MetricsImprovement", metricsHost);
            }

            CrossModuleCommunication<PluginLoadXME>.Subscribe(this.OnPluginsLoadedAndInitialized, DispatchThread.Async);
        }

        private void OnPluginsLoadedAndInitialized(PluginLoadXME obj)
        {
        }

        public void ConfigureLocalization()
        {
            // This function intentionally left blank
        }
    }
}
