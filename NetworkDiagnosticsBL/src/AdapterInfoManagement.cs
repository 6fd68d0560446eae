/*
 * Reads adapter data through System.Net.NetworkInformation, and driver data through a WMI query,
 * and returns it as arrays of BL entity objects. Each method that returns an array sets its out
 * value to null first and assigns the array only at the end; any exception is swallowed and the
 * method returns false. ConnectedAdapters and GatewayAddress support the connected-adapter
 * queries, and FirstAddress supports the base listing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using NetworkDiagnosticsBL.Entities;

namespace NetworkDiagnosticsBL
{
    /// <summary>
    /// Facts about the machine's network adapters, from the IP helper view of the interfaces.
    /// </summary>
    internal static class AdapterInfoManagement
    {
        /// <summary>
        /// Adapters that are up and reach a network through an IPv4 gateway.
        /// </summary>
        public static bool GetAdapterConnectedInfo(out AdapterConnectedInfo[] adapterConnectedInfo)
        {
            // On failure this stays null rather than becoming empty, so callers must check the
            // return value before using the array.
            adapterConnectedInfo = null;
            try
            {
                List<AdapterConnectedInfo> connected = new List<AdapterConnectedInfo>();
                // Each call enumerates the interfaces again, so the result is a snapshot that a
                // later call may not match.
                foreach (NetworkInterface adapter in ConnectedAdapters())
                {
                    string gateway = GatewayAddress(adapter);
                    // Adapters that are up but have no usable IPv4 gateway are left out of the
                    // result.
                    if (!string.IsNullOrEmpty(gateway))
                    {
                        connected.Add(new AdapterConnectedInfo { ConnectionName = adapter.Name, AdapterId = adapter.Id, GatewayAddress = gateway });
                    }
                }
                // If no adapter qualifies, the result is an empty array, not null.
                adapterConnectedInfo = connected.ToArray();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Every adapter except loopback and tunnels, with its first IPv4 and IPv6 address.
        /// </summary>
        public static bool GetAdapterBaseInfo(out AdapterBaseInfo[] adapterBaseInfo)
        {
            adapterBaseInfo = null;
            try
            {
                List<AdapterBaseInfo> adapters = new List<AdapterBaseInfo>();
                foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
                {
                    // Unlike ConnectedAdapters, this keeps adapters that are down; it drops only
                    // loopback and tunnel types.
                    if (adapter.NetworkInterfaceType == NetworkInterfaceType.Loopback || adapter.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                    {
                        continue;
                    }

                    UnicastIPAddressInformationCollection addresses = adapter.GetIPProperties().UnicastAddresses;
                    // IPv4 and IPv6 come out empty when the adapter has no address of that family.
                    // The MAC is hyphen-separated hex: bytes 00 1A 2B 3C 4D 5E give
                    // 00-1A-2B-3C-4D-5E, and an adapter with no hardware address gives an empty
                    // string. The status is the enum name, such as Up.
                    adapters.Add(new AdapterBaseInfo
                    {
                        ConnectionName = adapter.Name,
                        AdapterName = adapter.Description,
                        IPv4Address = FirstAddress(addresses, AddressFamily.InterNetwork),
                        IPv6Address = FirstAddress(addresses, AddressFamily.InterNetworkV6),
                        MAC = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes()),
                        OperationStatus = adapter.OperationalStatus.ToString()
                    });
                }
                adapterBaseInfo = adapters.ToArray();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Version and provider of the signed driver installed for the device of this description.
        /// </summary>
        public static bool GetAdapterDriverInfo(string deviceDescription, out string driverVersion, out string driverPublisher)
        {
            driverVersion = string.Empty;
            driverPublisher = string.Empty;
            try
            {
                // Backslashes are doubled before quotes are escaped, so the backslash added in
                // front of each quote is not doubled again; for example a'b becomes a\'b inside
                // the WQL literal.
                string name = deviceDescription.Replace("\\", "\\\\").Replace("'", "\\'");
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(
                    "SELECT DriverVersion, DriverProviderName FROM Win32_PnPSignedDriver WHERE DeviceName = '" + name + "'"))
                {
                    // Only the first match is used; if several drivers share the description,
                    // WMI's ordering decides which one is returned.
                    foreach (ManagementObject driver in searcher.Get())
                    {
                        driverVersion = Convert.ToString(driver["DriverVersion"]);
                        driverPublisher = Convert.ToString(driver["DriverProviderName"]);
                        return true;
                    }
                }
            }
            catch
            {
            }
            // This is reached when no driver matches or the query throws; the out values then
            // remain empty strings.
            return false;
        }

        /// <summary>
        /// The adapters that are up, each with the kind of device it is (wired, wireless or mobile
        /// broadband); other kinds are left out.
        /// </summary>
        public static bool GetMultipleConnections(out MultipleConnectionsInfo[] multipleConnectionsInfo)
        {
            multipleConnectionsInfo = null;
            try
            {
                List<MultipleConnectionsInfo> connections = new List<MultipleConnectionsInfo>();
                foreach (NetworkInterface adapter in ConnectedAdapters())
                {
                    DeviceType deviceType;
                    // Only these interface types are mapped. For example, a Wireless80211 adapter
                    // gives WLAN, while a type such as Ppp falls to default and is skipped.
                    switch (adapter.NetworkInterfaceType)
                    {
                        case NetworkInterfaceType.Ethernet:
                        case NetworkInterfaceType.GigabitEthernet:
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.FastEthernetFx:
                            deviceType = DeviceType.LAN;
                            break;
                        case NetworkInterfaceType.Wireless80211:
                            deviceType = DeviceType.WLAN;
                            break;
                        case NetworkInterfaceType.Wwanpp:
                        case NetworkInterfaceType.Wwanpp2:
                            deviceType = DeviceType.WWAN;
                            break;
                        default:
                            // Inside the switch, continue moves on to the next adapter, so no
                            // entry is added for an unmapped type.
                            continue;
                    }
                    connections.Add(new MultipleConnectionsInfo { ConnectionName = adapter.Name, AdapterDeviceType = deviceType });
                }
                multipleConnectionsInfo = connections.ToArray();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deferred query: GetAllNetworkInterfaces runs immediately, but the filter for up,
        /// non-loopback, non-tunnel adapters runs as the caller iterates.
        /// </summary>
        private static IEnumerable<NetworkInterface> ConnectedAdapters()
        {
            return NetworkInterface.GetAllNetworkInterfaces().Where(adapter =>
                adapter.OperationalStatus == OperationalStatus.Up
                && adapter.NetworkInterfaceType != NetworkInterfaceType.Loopback
                && adapter.NetworkInterfaceType != NetworkInterfaceType.Tunnel);
        }

        private static string GatewayAddress(NetworkInterface adapter)
        {
            foreach (GatewayIPAddressInformation gateway in adapter.GetIPProperties().GatewayAddresses)
            {
                if (gateway.Address.AddressFamily == AddressFamily.InterNetwork && !gateway.Address.Equals(System.Net.IPAddress.Any))
                {
                    return gateway.Address.ToString();
                }
            }
            // An empty string means there is no usable gateway; GetAdapterConnectedInfo drops such
            // adapters.
            return string.Empty;
        }

        private static string FirstAddress(UnicastIPAddressInformationCollection addresses, AddressFamily family)
        {
            // Addresses are taken in collection order, so with several addresses of one family
            // only the first is reported.
            foreach (UnicastIPAddressInformation address in addresses)
            {
                if (address.Address.AddressFamily == family)
                {
                    return address.Address.ToString();
                }
            }
            // Returns an empty string when the collection has no address of the requested family.
            return string.Empty;
        }
    }
}
