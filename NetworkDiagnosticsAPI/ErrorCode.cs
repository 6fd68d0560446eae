/*
 * Numeric result codes for the repair flows: zero means success, and each nonzero value names the
 * step where the repair failed. The codes are long constants, so their values are compiled into
 * the code that uses them, and changing a value means rebuilding those callers too.
 */
namespace NetworkDiagnosticsAPI
{
    /// <summary>
    /// Results of the auto-fix operations: success, or the step at which the repair stopped.
    /// </summary>
    public static class ErrorCode
    {
        public const long ConnectToInternetSuccess = 0;
        public const long ConnectToInternetFailed = 1;
        public const long StartDHCPServiceFailed = 2;
        public const long StartDNSServiceFailed = 3;
        public const long CableNotPlugIn = 4;
        public const long EnableLANFailed = 5;
        public const long EnableWLANFailed = 6;
        public const long GetWLANPowerStateFailed = 7;
        public const long TurnOnWLANPowerFailed = 8;
        public const long ConnectToWLANNetworkFailed = 9;
        public const long EnableWWANFailed = 10;
        public const long GetWWANPowerStateFailed = 11;
        public const long TurnOnWWANPowerFailed = 12;
        public const long WWANDeviceIsNotActived = 13;
        public const long ConnectToWWANNetworkFailed = 14;
    }
}
