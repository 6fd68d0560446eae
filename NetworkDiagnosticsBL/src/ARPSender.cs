using System;
using System.Net;
using System.Runtime.InteropServices;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Resolves the MAC address of an IPv4 host on the local network with an ARP request.
    /// </summary>
    internal static class ARPSender
    {
        [DllImport("iphlpapi.dll", ExactSpelling = true)]
        private static extern int SendARP(int destIp, int srcIp, byte[] pMacAddr, ref int phyAddrLen);

        /// <summary>
        /// destMac gets the address as six hyphen-separated hex bytes; false when the addresses are
        /// not IPv4 or no host answered.
        /// </summary>
        public static bool SendARPMessage(string destIp, string srcIp, out string destMac)
        {
            destMac = string.Empty;
            IPAddress dest;
            IPAddress src;
            if (!IPAddress.TryParse(destIp, out dest) || !IPAddress.TryParse(srcIp, out src)
                || dest.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork
                || src.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            {
                return false;
            }

            byte[] mac = new byte[6];
            int macLength = mac.Length;
            if (SendARP(BitConverter.ToInt32(dest.GetAddressBytes(), 0), BitConverter.ToInt32(src.GetAddressBytes(), 0), mac, ref macLength) != 0)
            {
                return false;
            }

            destMac = BitConverter.ToString(mac, 0, macLength);
            return true;
        }
    }
}
