/*
 * Switch states On and Off; Unknown is first, so it is the default value.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum WHSwitchState
    {
        Unknown,
        On,
        Off
    }
}
