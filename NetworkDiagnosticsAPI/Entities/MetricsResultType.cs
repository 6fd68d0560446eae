namespace NetworkDiagnosticsAPI.Entities
{
    /// <summary>
    /// The repair step a metrics entry reports; the name is what the metrics file records.
    /// </summary>
    public enum MetricsResultType
    {
        ProxySettingsAutoDetect,
        SetProxy,
        DisableProxy,
        RecoverProxySettings,
        RenewIP,
        FlushDNSCache,
        StartDHCPService,
        StartDNSService,
        EnableLAN,
        EnableWLAN,
        EnableWWAN,
        TurnOnWLANPower,
        TurnOnWWANPower,
        ConnectToWLANNetwork,
        DisconnectToWLANNetwork,
        ConnectToWWANNetwork,
        DisconnectToWWANNetwork
    }
}
