using WelbeLio.App;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Hosts TService over TCP on the loopback address for the host process it runs in; clients
    /// of any process and session address it by host process and contract.
    /// </summary>
    public abstract class ProcessBridgeWcfHost<TService, TContract> : WcfHostBase
    {
        private const int BasePort = 42000;
        private const int ContractSlots = 500;
        private const int ProcessSlots = 8;

        protected ProcessBridgeWcfHost()
            : base(typeof(TService), typeof(TContract), WcfBindings.Tcp(), EndpointAddress(AppCore.HostProcess))
        {
        }

        public static System.ServiceModel.EndpointAddress EndpointAddress(VCHostProcess hostProcess)
        {
            return new System.ServiceModel.EndpointAddress(string.Format(@"net.tcp://127.0.0.1:{0}/WCFTest/Process{1}/CrossComm/{2}",
                Port(hostProcess), (int)hostProcess, typeof(TContract)));
        }

        // Each host gets a port of its own (Mono's TCP transport cannot share one port between
        // hosts): a slot per contract, taken from a stable hash of its name, and a port per
        // process inside the slot.
        private static int Port(VCHostProcess hostProcess)
        {
            uint hash = 2166136261;
            foreach (char c in typeof(TContract).FullName)
            {
                hash = (hash ^ c) * 16777619;
            }
            return BasePort + (int)(hash % ContractSlots) * ProcessSlots + (int)hostProcess;
        }
    }
}
