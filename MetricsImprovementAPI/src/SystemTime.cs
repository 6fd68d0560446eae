/*
 * Holds a date and time as eight 16-bit fields at fixed 2-byte offsets in a 16-byte block, built
 * from a DateTime converted to UTC.
 */
namespace MetricsImprovementAPI
{
    using System;
    using System.Runtime.InteropServices;

    [StructLayout(LayoutKind.Explicit, Size = 16)]
    public struct SystemTime
    {
        [FieldOffset( 0)] public ushort Year;
        [FieldOffset( 2)] public ushort Month;
        [FieldOffset( 4)] public ushort DayOfWeek;
        [FieldOffset( 6)] public ushort Day;
        [FieldOffset( 8)] public ushort Hour;
        [FieldOffset(10)] public ushort Minute;
        [FieldOffset(12)] public ushort Second;
        [FieldOffset(14)] public ushort Milliseconds;

        public SystemTime(DateTime dateTime)
        {
            dateTime = dateTime.ToUniversalTime();
            Year = (ushort)dateTime.Year;
            Month = (ushort)dateTime.Month;
            // DayOfWeek stores the enum's number, with Sunday as 0.
            DayOfWeek = (ushort)dateTime.DayOfWeek;
            Day = (ushort)dateTime.Day;
            Hour = (ushort)dateTime.Hour;
            Minute = (ushort)dateTime.Minute;
            Second = (ushort)dateTime.Second;
            Milliseconds = (ushort)dateTime.Millisecond;
        }

        /// <summary>
        /// new DateTime(ticks) has Kind Unspecified, which ToUniversalTime treats as local time. At
        /// UTC+2, ticks for 10:30 give Hour 8 and Minute 30.
        /// </summary>
        public static implicit operator SystemTime(long ticks)
        {
            return new SystemTime(new DateTime(ticks));
        }
    }
}
