/*
 * WWAN power states; NoWWAN is first, so it is the default value.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum WWANPowerState
    {
        NoWWAN,
        PowerOn,
        PowerOff
    }
}
