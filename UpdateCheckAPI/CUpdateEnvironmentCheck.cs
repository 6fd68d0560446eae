/*
 * Asks WinINet's connected-state call whether the machine reports any connection, and whether that
 * connection uses a modem (dial-up) link.
 */
using System.Runtime.InteropServices;

namespace UpdateCheckAPI
{
    /// <summary>
    /// Checks of the machine's surroundings made before an update is looked for.
    /// </summary>
    public static class CUpdateEnvironmentCheck
    {
        [DllImport("wininet.dll")]
        private static extern bool InternetGetConnectedState(out int lpdwFlags, int dwReserved);

        public static bool IsInternetAvailable()
        {
            int flags;
            // Only the call's true or false result counts here; the returned flags are ignored.
            return InternetGetConnectedState(out flags, 0);
        }

        public static bool IsInternetTypeDUN()
        {
            const int INTERNET_CONNECTION_MODEM = 0x01;
            int flags;
            // Dial-up means the call succeeded and the modem bit is set in the flags.
            return InternetGetConnectedState(out flags, 0) && (flags & INTERNET_CONNECTION_MODEM) != 0;
        }
    }
}
