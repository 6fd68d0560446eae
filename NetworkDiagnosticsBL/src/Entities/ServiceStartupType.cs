/*
 * Service startup modes with explicit values, from Automatic as 0 to Disabled as 2.
 */
namespace NetworkDiagnosticsBL.Entities
{
    public enum ServiceStartupType
    {
        Automatic = 0,
        Manual = 1,
        Disabled = 2
    }
}
