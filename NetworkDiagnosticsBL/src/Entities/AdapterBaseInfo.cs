/*
 * Basic adapter facts as text: the names, first IPv4 and IPv6 addresses, hyphenated MAC, and
 * operational status name.
 */
namespace NetworkDiagnosticsBL.Entities
{
    public class AdapterBaseInfo
    {
        public string ConnectionName { get; set; }

        public string AdapterName { get; set; }

        public string IPv4Address { get; set; }

        public string IPv6Address { get; set; }

        public string MAC { get; set; }

        public string OperationStatus { get; set; }
    }
}
