using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace WelbeLio.Network
{
    /// <summary>
    /// Local network state; asked after the internet cannot be reached.
    /// </summary>
    public class NetworkConnect
    {
        /// <summary>
        /// True when an adapter other than loopback or a tunnel is up with an IPv4 address, so the
        /// machine is on a local network although the internet is not reachable.
        /// </summary>
        public bool IsLimitedConnection()
        {
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (adapter.OperationalStatus != OperationalStatus.Up
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback
                    || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    continue;

                foreach (UnicastIPAddressInformation address in adapter.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        return true;
                }
            }
            return false;
        }
    }
}
