using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsAPI
{
    /// <summary>
    /// Network diagnosis and repair: connectivity, adapters, router, proxy, IP lease, services,
    /// LAN/WLAN/WWAN devices and radios, and the auto-fix flows built from them.
    /// </summary>
    public interface INetworkDiagnosticsAPI
    {
        bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo);

        bool GetRouterInfoSync(out RouterInfo[] routerInfo);

        bool IsIPAddressValid();

        bool ReleaseIP();

        bool RenewIP();

        bool StartDHCPService();

        bool StartDNSService();

        bool EnableLAN();

        bool DisableLAN();

        bool EnableWLAN();

        bool DisableWLAN();

        bool EnableWWAN();

        bool DisableWWAN();

        bool InitializeConnectivityNotifications();

        bool FinalizeConnectivityNotifications();
    }
}
