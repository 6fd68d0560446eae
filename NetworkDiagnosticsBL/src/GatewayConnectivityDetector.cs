/*
 * Decides connectivity by pinging the IPv4 gateway of each connected adapter in order and
 * returning true at the first reply.
 */
using System.Net.NetworkInformation;
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Whether the gateway of a connected adapter answers a ping.
    /// </summary>
    internal class GatewayConnectivityDetector
    {
        /// <summary>
        /// Wait per ping in milliseconds; with two silent gateways, the check can take about six
        /// seconds.
        /// </summary>
        private const int PING_TIMEOUT = 3000;

        public bool IsConnected()
        {
            AdapterConnectedInfo[] adapters;
            // If the adapter query fails, the result counts as not connected.
            if (!AdapterInfoManagement.GetAdapterConnectedInfo(out adapters))
            {
                return false;
            }

            foreach (AdapterConnectedInfo adapter in adapters)
            {
                try
                {
                    using (Ping ping = new Ping())
                    {
                        if (ping.Send(adapter.GatewayAddress, PING_TIMEOUT).Status == IPStatus.Success)
                        {
                            return true;
                        }
                    }
                }
                catch (PingException)
                {
                }
            }
            // Also reached when no adapter has a gateway, so an empty list means not connected.
            return false;
        }
    }
}
