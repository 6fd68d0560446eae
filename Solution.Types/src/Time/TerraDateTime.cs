/*
 * Converts a stored date-time string to local time, reading strings that carry no offset as UTC.
 */
using System;

namespace Solution.Types.Time
{
    public class TerraDateTime
    {
       /// <summary>
       /// Convert a datetimeString t the local time DateTime
       /// </summary>
       /// <returns></returns>
        public static DateTime ToLocalTime(string dtString)
        {
            DateTime dt = DateTime.Now;
            // Null or empty input gives the current local time rather than an error.
            if (string.IsNullOrEmpty(dtString))
            {
                return dt;
            }

            try
            {
                DateTime tmpDT = DateTime.Parse(dtString);
                // Only the fields are copied, not the Kind, so an unmarked "12:00" becomes 12:00
                // UTC, then 14:00 local in a UTC+2 zone; ticks below a millisecond are lost.
                DateTime newDT = new DateTime(tmpDT.Year, tmpDT.Month, tmpDT.Day, tmpDT.Hour, tmpDT.Minute, tmpDT.Second, tmpDT.Millisecond, System.DateTimeKind.Utc);
                // Strings with Z or an offset already parse to Local kind and are returned as
                // parsed.
                dt = tmpDT.Kind == System.DateTimeKind.Local ? tmpDT : newDT.ToLocalTime();
            }
            catch
            {
                // Parses again without conversion, so input the first parse rejected throws again
                // here, out to the caller.
                dt = DateTime.Parse(dtString);
            }
            return dt;
        }
    }
}
