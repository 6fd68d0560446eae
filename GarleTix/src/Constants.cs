/*
 * Windows message and parameter codes for session changes, logoff, end-of-session queries and
 * power broadcasts; the form's WndProc uses the session-logoff pair.
 */
using System;

namespace GarleTix
{
    public class Constants 
    {
        public const Int32 WM_WTSSESSION_CHANGE = 0x02B1;
        public const Int32 WTS_SESSION_LOGOFF = 0x6;

        public const Int32 WM_QUERYENDSESSION = 0x11;
        public const Int32 WM_ENDSESSION = 0x16;

        public const Int32 WM_POWERBROADCAST = 0x0218;
        public const Int32 PBT_APMRESUMEAUTOMATIC = 0x0012;
        public const Int32 PBT_APMSUSPEND = 0x0004;
        public const Int32 PBT_APMPOWERSTATUSCHANGE = 0xA;
    }
}
