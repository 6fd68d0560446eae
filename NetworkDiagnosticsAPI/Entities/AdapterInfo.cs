/*
 * Describes one network adapter for API callers: its connection and device names, addresses, a
 * connected flag, connection type, and installed driver version and publisher.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public class AdapterInfo
    {
        public string ConnectionName { get; set; }

        public string AdapterName { get; set; }

        public string IPv4Address { get; set; }

        public string IPv6Address { get; set; }

        public string MacAddress { get; set; }

        public bool ConnectionState { get; set; }

        public string ConnectionType { get; set; }

        public string DriverVersion { get; set; }

        public string DriverPublisher { get; set; }
    }
}
