/*
 * Network location categories; Unknown is first, so it is the default value.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum NetworkCategory
    {
        Unknown,
        PublicNetwork,
        HomeNetwork,
        OfficeNetwork,
        WorkgroupNetwork
    }
}
