using System.ServiceModel;
using NetworkDiagnosticsAPI;
using NetworkDiagnosticsAPI.Entities;
using WelbeLio.App;

namespace NetworkDiagnosticsBL.Wcf
{
    /// <summary>
    /// The agent side of the contract: each call runs on the agent's shared NetworkDiagnosticsBL.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class NetworkDiagnosticsService : INetworkDiagnosticsServiceContract
    {
        private INetworkDiagnosticsAPI NetworkDiagnostics
        {
            get { return AppCore.ApplicationService.GetInstanceOf<INetworkDiagnosticsAPI>(); }
        }

        public bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo)
        {
            return NetworkDiagnostics.GetNetworkCategoryInfo(out networkCategoryInfo);
        }

        public bool GetRouterInfoSync(out RouterInfo[] routerInfo)
        {
            return NetworkDiagnostics.GetRouterInfoSync(out routerInfo);
        }

        public bool IsIPAddressValid()
        {
            return NetworkDiagnostics.IsIPAddressValid();
        }

        public bool ReleaseIP()
        {
            return NetworkDiagnostics.ReleaseIP();
        }

        public bool RenewIP()
        {
            return NetworkDiagnostics.RenewIP();
        }

        public bool StartDHCPService()
        {
            return NetworkDiagnostics.StartDHCPService();
        }

        public bool StartDNSService()
        {
            return NetworkDiagnostics.StartDNSService();
        }

        public bool EnableLAN()
        {
            return NetworkDiagnostics.EnableLAN();
        }

        public bool DisableLAN()
        {
            return NetworkDiagnostics.DisableLAN();
        }

        public bool EnableWLAN()
        {
            return NetworkDiagnostics.EnableWLAN();
        }

        public bool DisableWLAN()
        {
            return NetworkDiagnostics.DisableWLAN();
        }

        public bool EnableWWAN()
        {
            return NetworkDiagnostics.EnableWWAN();
        }

        public bool DisableWWAN()
        {
            return NetworkDiagnostics.DisableWWAN();
        }

        public bool InitializeConnectivityNotifications()
        {
            return NetworkDiagnostics.InitializeConnectivityNotifications();
        }

        public bool FinalizeConnectivityNotifications()
        {
            return NetworkDiagnostics.FinalizeConnectivityNotifications();
        }
    }
}
