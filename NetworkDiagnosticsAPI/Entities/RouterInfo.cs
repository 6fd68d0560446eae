/*
 * A connection's router: its IP and MAC address, plus a manufacturer and manufacturer URL that a
 * UPnP search can fill in.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public class RouterInfo
    {
        public string ConnectionName { get; set; }

        public string IpAddress { get; set; }

        public string MacAddress { get; set; }

        public string Manufacturer { get; set; }

        public string ManufacturerURL { get; set; }
    }
}
