/*
 * The action kinds a metrics entry can report; Solution is the only one defined.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum MetricsActionType
    {
        Solution
    }
}
