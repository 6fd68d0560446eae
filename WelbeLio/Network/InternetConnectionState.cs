/*
 * Three levels of reachability, from Connected down to Disconnected.
 */
namespace WelbeLio.Network
{
    public enum InternetConnectionState
    {
        Connected,
        LimitedConnectivity,
        Disconnected
    }
}
