using System;
using System.Globalization;

namespace WelbeLio.Metrics
{
    /// <summary>
    /// Formats shared by the metrics code: dates are written in the US culture as "yyyy/MM/dd",
    /// the form the upload dates are stored and parsed in.
    /// </summary>
    public static class MetricsUtility
    {
        public static readonly CultureInfo USCulture = new CultureInfo("en-US");

        public const string UserAgent = "PELVOVAN Care";

        public static string FormatDate(DateTime dateTime)
        {
            return dateTime.ToString("yyyy/MM/dd", USCulture);
        }
    }
}
