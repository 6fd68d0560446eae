/*
 * Turns the Windows screensaver on or off and keeps the machine from sleeping, using Win32 calls.
 * disableScreensaver flips the screensaver-active setting through SystemParametersInfo.
 * disableStandbyHibernate either creates a power request and sets the system, away-mode and
 * display request types on it, or clears those types and closes the handle. The request handle is
 * kept in m_WakeupPowerRequest between the two calls, so a call with true is released only by a
 * later call with false on the same instance.
 */
using System;
using System.Runtime.InteropServices;

namespace MiteVel.Utilities.VCUtilities
{
    public class AccFunction
    {
        private const int SPI_SETSCREENSAVEACTIVE = 0x0011; //17
        private const int SPI_GETSCREENSAVEACTIVE = 0x0010; //16
        /// <summary>
        /// Values for POWER_REQUEST_CONTEXT.Version and Flags. Flag 1 tells PowerCreateRequest to
        /// read SimpleReasonString, and flag 2 tells it to read the detailed reason block.
        /// </summary>
        private const int POWER_REQUEST_CONTEXT_VERSION = 0;
        private const int POWER_REQUEST_CONTEXT_SIMPLE_STRING = 1;
        private const int POWER_REQUEST_CONTEXT_DETAILED_STRING = 2;
        /// <summary>
        /// PowerCreateRequest returns this value on failure. The class also uses it to mean that no
        /// request handle is held.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;

        [DllImport("user32", CharSet = CharSet.Auto)]
        extern static bool SystemParametersInfo(int uAction, bool uParam, int lpvParam, int fuWinIni);

        [DllImport("kernel32.dll")]
        static extern uint SetThreadExecutionState(uint esFlags);

        [DllImport("kernel32.dll")]
        static extern int PowerCreateRequest(ref POWER_REQUEST_CONTEXT Context);

        [DllImport("kernel32.dll")]
        static extern bool PowerSetRequest(int PowerRequestHandle, PowerRequestType RequestType);

        [DllImport("kernel32.dll")]
        static extern bool PowerClearRequest(int PowerRequestHandle, PowerRequestType RequestType);

        [DllImport("kernel32.dll")]
        static extern bool CloseHandle(int hObject);

        /// <summary>
        /// Marshalled as the native reason context. CharSet.Unicode together with LPWStr passes the
        /// reason text as a pointer to a UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct POWER_REQUEST_CONTEXT
        {
            public uint Version;
            public uint Flags;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string SimpleReasonString;
        }

        /// <summary>
        /// Detailed form of the context. Instead of a single text, it carries a resource module, a
        /// string ID and an array of reason strings.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct POWER_REQUEST_CONTEXT_DETAILED
        {
            public uint Version;
            public uint Flags;
            public PowerRequestContextDetailedInformation DetailedInformation;
        }

        public struct PowerRequestContextDetailedInformation
        {
            public IntPtr LocalizedReasonModule;
            public uint LocalizedReasonId;
            public uint ReasonStringCount;
            [MarshalAs(UnmanagedType.LPWStr)]
            public string[] ReasonStrings;
        }

        /// <summary>
        /// Numbered to match the native request types passed to PowerSetRequest and
        /// PowerClearRequest.
        /// </summary>
        enum PowerRequestType
        {
            PowerRequestDisplayRequired = 0,
            PowerRequestSystemRequired = 1,
            PowerRequestAwayModeRequired = 2,
            PowerRequestMaximum = 3
        }

        /// <summary>
        /// Handle of the live power request. It is INVALID_HANDLE_VALUE when none is held, and
        /// EnableSleepMode checks this before clearing anything.
        /// </summary>
        int m_WakeupPowerRequest = INVALID_HANDLE_VALUE;

        public void disableScreensaver(bool OnorOff)
        {
            // True turns the screensaver off (uParam false) and false turns it back on. The final
            // 0 means the change is not written to the user profile.
            if (OnorOff)
            {
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, false, 0, 0);
            }
            else
            {
                SystemParametersInfo(SPI_SETSCREENSAVEACTIVE, true, 0, 0);
            }
        }

        public void disableStandbyHibernate(bool OnorOff)
        {
            // Any exception from the native calls is swallowed and the error code returned by the
            // helpers is discarded, so the caller receives no result.
            try
            {
                if (OnorOff)
                {
                    DisableSleepMode();
                }
                else
                {
                    EnableSleepMode();
                }
            }
            catch { }
        }

        private int EnableSleepMode()
        {
            int iLastError = 0;
            if (m_WakeupPowerRequest != INVALID_HANDLE_VALUE)
            {
                // The || chain stops at the first failed clear, so any later request types are
                // left as they are; the handle is still closed below.
                if (!PowerClearRequest(m_WakeupPowerRequest, PowerRequestType.PowerRequestSystemRequired) || !PowerClearRequest(m_WakeupPowerRequest, PowerRequestType.PowerRequestAwayModeRequired) || !PowerClearRequest(m_WakeupPowerRequest, PowerRequestType.PowerRequestDisplayRequired))
                {
                    iLastError = Marshal.GetLastWin32Error();
                }
            }
            else
            {
                // No handle is held, so there is nothing to clear. The method still returns the
                // thread's last Win32 error.
                iLastError = Marshal.GetLastWin32Error();
            }
            // Closing the handle and resetting it makes a repeated call do nothing except look up
            // the last error.
            if (m_WakeupPowerRequest != INVALID_HANDLE_VALUE)
            {
                CloseHandle(m_WakeupPowerRequest);
                m_WakeupPowerRequest = INVALID_HANDLE_VALUE;
            }
            return iLastError;
        }

        private int DisableSleepMode()
        {
            int iLastError = 0;
            POWER_REQUEST_CONTEXT PowerRequestContext;

            PowerRequestContext.Version = POWER_REQUEST_CONTEXT_VERSION;
            PowerRequestContext.Flags = POWER_REQUEST_CONTEXT_SIMPLE_STRING;
            PowerRequestContext.SimpleReasonString = "PELVOVAN Care is running";

            // Each call creates a new request and stores its handle, replacing any handle already
            // held.
            m_WakeupPowerRequest = PowerCreateRequest(ref PowerRequestContext);
            if (m_WakeupPowerRequest != INVALID_HANDLE_VALUE)
            {
                // Sets the system, away-mode and display request types in turn. A failure stops
                // the chain and records the error, and the handle stays stored for a later clear.
                if (!PowerSetRequest(m_WakeupPowerRequest, PowerRequestType.PowerRequestSystemRequired) || !PowerSetRequest(m_WakeupPowerRequest, PowerRequestType.PowerRequestAwayModeRequired) || !PowerSetRequest(m_WakeupPowerRequest, PowerRequestType.PowerRequestDisplayRequired))
                {
                    iLastError = Marshal.GetLastWin32Error();
                }
            }
            else
            {
                iLastError = Marshal.GetLastWin32Error();
            }

            return iLastError;
        }
    }
}
