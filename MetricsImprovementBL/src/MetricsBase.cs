namespace WelbeLio.Metrics
{
    using System;
    using System.Globalization;
    using System.IO;
    using Microsoft.Win32;
    using MiteVel.Utilities.VCUtilities;

    /// <summary>
    /// Upload bookkeeping shared by the metrics uploaders. Dates are kept as "yyyy/MM/dd" values
    /// under the product's registry key; the metrics GUID is the one the metrics file is written
    /// with.
    /// </summary>
    public class MetricsBase
    {
        private const string MetricsRegistryKey = @"SOFTWARE\Sony Corporation\Metrics";
        private const string RetryDateName = "UploadRetryDate";
        private const string ServerDisabledName = "ServerDisabledUploadDate";
        private const string ServerStatusName = "MetricsServerStatus";
        private const int RetryDays = 1;
        private const int ServerDisabledDays = 30;
        private const int MaxUploadYears = 3;

        public static string MetricsGUID
        {
            get
            {
                try
                {
                    using (RegistryKey key = Registry.LocalMachine.OpenSubKey(MetricsRegistryKey, false))
                    {
                        object value = key == null ? null : key.GetValue("GUID");
                        return value == null ? null : value.ToString();
                    }
                }
                catch
                {
                    return null;
                }
            }
        }

        public static void DeleteFile(string fileName)
        {
            try
            {
                if (!string.IsNullOrEmpty(fileName) && File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch
            {
            }
        }

        protected static void SetRegistryDate(string name, DateTime date)
        {
            VCCommonFunc.SetRegistryValue(name, MetricsUtility.FormatDate(date));
        }

        protected static DateTime? GetRegistryDate(string name)
        {
            DateTime date;
            string value = VCCommonFunc.GetRegistryValue(name);
            if (!string.IsNullOrEmpty(value)
                && DateTime.TryParseExact(value, "yyyy/MM/dd", MetricsUtility.USCulture, DateTimeStyles.None, out date))
            {
                return date;
            }
            return null;
        }

        protected static void SetRetryDate(DateTime currentDateTime)
        {
            SetRegistryDate(RetryDateName, currentDateTime);
        }

        /// <summary>
        /// After a failed upload the next attempt waits a day.
        /// </summary>
        protected static bool RetryTimeLimitPassed(DateTime currentDateTime)
        {
            DateTime? retryDate = GetRegistryDate(RetryDateName);
            return !retryDate.HasValue || retryDate.Value.AddDays(RetryDays) <= currentDateTime;
        }

        /// <summary>
        /// True while the server's last "disable" answer is recent, so it is not asked again.
        /// </summary>
        protected static bool CachedServerDisabledUpload(DateTime currentDateTime)
        {
            DateTime? disabledDate = GetRegistryDate(ServerDisabledName);
            return disabledDate.HasValue && disabledDate.Value.AddDays(ServerDisabledDays) > currentDateTime;
        }

        protected static void SetServerDisabledUploadCache(string formattedDate)
        {
            if (!string.IsNullOrEmpty(formattedDate))
            {
                VCCommonFunc.SetRegistryValue(ServerDisabledName, formattedDate);
            }
        }

        /// <summary>
        /// Metrics are uploaded for a limited time after the first boot of the product.
        /// </summary>
        protected static bool ExceededMaxUploadPeriod(DateTime currentDateTime)
        {
            DateTime firstBoot;
            string value = VCCommonFunc.GetRegistryValue("FirstBoot");
            return !string.IsNullOrEmpty(value)
                && DateTime.TryParseExact(value, "yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out firstBoot)
                && firstBoot.AddYears(MaxUploadYears) < currentDateTime;
        }

        /// <summary>
        /// The metrics state the server set for this machine's region; "enable" until it sets one.
        /// </summary>
        protected static string GetMetricsServerStatus()
        {
            string status = VCCommonFunc.GetRegistryValue(ServerStatusName);
            return string.IsNullOrEmpty(status) ? "enable" : status;
        }

        protected static void DeleteIntelReports()
        {
            DeleteFile(VCPathManager.MetricsFilePath);
        }
    }
}
