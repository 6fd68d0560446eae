/*
 * Pairs a connection name with the network category of that connection.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public class NetworkCategoryInfo
    {
        public string ConnectionName { get; set; }

        public NetworkCategory Category { get; set; }
    }
}
