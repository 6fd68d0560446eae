/*
 * Device kinds: wired LAN, wireless WLAN and mobile broadband WWAN.
 */
namespace NetworkDiagnosticsBL.Entities
{
    public enum DeviceType
    {
        LAN,
        WLAN,
        WWAN
    }
}
