/*
 * Sets up the network diagnostics module as a shared MEF export. It marks itself initialized, and
 * only in the standard service host does it open the WCF host, register it as "ND", then set a
 * named global event to signal readiness.
 */
using System.ComponentModel.Composition;
using WelbeLio.Plugins;
using WelbeLio.App;
using System.Threading;
using MiteVel.Utilities.KeyUtilities;
using NetworkDiagnosticsBL.Wcf;

namespace NetworkDiagnosticsBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NDModuleInit : IModuleInit
    {
        private bool isInitialized = false;
        private EventWaitHandle eventHandleNet = null;

        public void Initialize()
        {
            this.IsInitialized = true;
            // The handle is fetched in every host process but is only set in the standard service
            // branch.
            this.eventHandleNet = SimpleEventSync.GetEventHandle("Global\\VCAgent_ND_WCF_Ready");

            if (AppCore.HostProcess == VCHostProcess.VCStandardService)
            {
                // host WCF services
                NetworkDiagnosticsHost ndHost = new NetworkDiagnosticsHost();
                ndHost.Open();
                AppCore.WcfHosts.RegisterHost("ND", ndHost);

                if (null != this.eventHandleNet)
                {
                    // Setting comes after Open and registration, so a waiter is released only once
                    // the host is open and registered.
                    this.eventHandleNet.Set();
                }
            }
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            set { isInitialized = value; }
        }
    }
}
