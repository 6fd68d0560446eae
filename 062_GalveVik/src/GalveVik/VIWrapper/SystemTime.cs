using System;
using System.Runtime.InteropServices;

namespace GalveVik.VIWrapper
{
    /// <summary>
    /// The Win32 SYSTEMTIME layout, in UTC.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct SystemTime
    {
        public ushort Year;
        public ushort Month;
        public ushort DayOfWeek;
        public ushort Day;
        public ushort Hour;
        public ushort Minute;
        public ushort Second;
        public ushort Milliseconds;

        public SystemTime(DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            Year = (ushort)dateTime.Year;
            Month = (ushort)dateTime.Month;
            DayOfWeek = (ushort)dateTime.DayOfWeek;
            Day = (ushort)dateTime.Day;
            Hour = (ushort)dateTime.Hour;
            Minute = (ushort)dateTime.Minute;
            Second = (ushort)dateTime.Second;
            Milliseconds = (ushort)dateTime.Millisecond;
        }
    }
}
