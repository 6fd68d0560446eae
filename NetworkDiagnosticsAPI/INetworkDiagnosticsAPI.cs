using System;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsAPI
{
    /// <summary>
    /// Network diagnosis and repair: connectivity, adapters, router, proxy, IP lease, services,
    /// LAN/WLAN/WWAN devices and radios, and the auto-fix flows built from them.
    /// </summary>
    public interface INetworkDiagnosticsAPI
    {
        bool IsConnectedToInternet();

        bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo);

        bool IsConnectedToRouter();

        bool GetNetworkAdpterInfo(out AdapterInfo[] adapterInfoList);

        bool GetRouterInfoSync(out RouterInfo[] routerInfo);

        bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo);

        bool CheckProxySettingsAutoDetect();

        bool EnableProxySettings();

        bool DisableProxySettings();

        bool IsProxyAddressSet();

        bool IsProxySettingsEnabled();

        bool IsIPAddressValid();

        bool ReleaseIP();

        bool RenewIP();

        bool FlushDNSCache();

        bool LaunchWindowsNDUI();

        bool StartDHCPService();

        bool StartDNSService();

        bool IsServiceRunning(string serviceName);

        bool IsCablePlugIn();

        event EventHandler<WHSwitchStateArgs> RegistryChangeEvent;

        long AutoFixNetworkIssues();

        bool IsLANExist();

        bool IsLANEnabled();

        bool EnableLAN();

        bool DisableLAN();

        long AutoFixLAN();

        bool IsWLANExist();

        bool IsWLANEnabled();

        bool EnableWLAN();

        bool DisableWLAN();

        bool GetWLANPowerState(out WLANPowerState wlanPowerState);

        bool TurnOnSoftwareSwitch();

        bool TurnOnWLANPower();

        bool TurnOffWLANPower();

        bool ConnectToWLANNetwork(out string profileName);

        bool DisconnectToWLANNetwork();

        long AutoFixWLAN();

        bool IsWWANExist();

        bool IsWWANEnabled();

        bool EnableWWAN();

        bool DisableWWAN();

        bool GetWWANPowerState(out WWANPowerState wwanPowerState);

        bool TurnOnWWANPower();

        bool TurnOffWWANPower();

        bool ConnectToWWANNetwork();

        bool DisconnectToWWANNetwork();

        bool GetCellularDeviceType(out CellularDeviceType cellularDevType);

        bool IsWWANActivated();

        bool IsWWANSoftwareRadioOn();

        void TurnOnWWANSoftwareRadio();

        long AutoFixWWAN();

        bool IsWirelessHardwareSwitchOn();

        event EventHandler<ConnectivityChangedArgs> InternetConnectivityChanged;

        event EventHandler<ConnectivityChangedArgs> RouterConnectivityChanged;

        bool InitializeConnectivityNotifications();

        bool FinalizeConnectivityNotifications();

        void MetricsLog(bool resCondition, MetricsResultType metricsResultType);

        void MetricsLog(MetricsActionType metricsActionType, MetricsResultType metricsResultType);
    }
}
