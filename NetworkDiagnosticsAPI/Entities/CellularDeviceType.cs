/*
 * The kinds of cellular device: GSM, CDMA, or OTHER.
 */
namespace NetworkDiagnosticsAPI.Entities
{
    public enum CellularDeviceType
    {
        OTHER,
        GSM,
        CDMA
    }
}
