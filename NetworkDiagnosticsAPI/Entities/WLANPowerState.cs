/*
 * WLAN power states; NoWLAN is first, so it is the default value.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum WLANPowerState
    {
        NoWLAN,
        PowerOn,
        PowerOff
    }
}
