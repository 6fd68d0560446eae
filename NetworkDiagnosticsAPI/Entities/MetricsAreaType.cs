/*
 * The area kinds a metrics entry can report; NetworkDiag is the only one defined.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum MetricsAreaType
    {
        NetworkDiag
    }
}
