using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Management;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace GalveVik.Utilities
{
    /// <summary>
    /// Shared helpers of the KT plug-ins. Data files carry their date as yyyyMMdd in the last
    /// eight characters of the name. An instance holds the machine's product identity (WMI
    /// Win32_ComputerSystemProduct), from which the plug-ins build their record key.
    /// </summary>
    public class CommonFunc
    {
        private const string DATE_FORMAT = "yyyyMMdd";

        public CommonFunc()
        {
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Name, IdentifyingNumber, UUID FROM Win32_ComputerSystemProduct"))
            {
                foreach (ManagementBaseObject product in searcher.Get())
                {
                    Name = Convert.ToString(product["Name"]);
                    IdentifyingNumber = Convert.ToString(product["IdentifyingNumber"]);
                    UUID = Convert.ToString(product["UUID"]);
                    break;
                }
            }
        }

        public string Name { get; private set; }

        public string IdentifyingNumber { get; private set; }

        public string UUID { get; private set; }

        /// <summary>
        /// Adds the folder's files that match the pattern to the week (Sunday to Saturday) of the
        /// date in their name, oldest week first. Files of another extension than the pattern's,
        /// or without a date, are left out.
        /// </summary>
        public static void GetWeekFileList(string folder, string searchPattern, ref List<WeeklyFileInfo> weeklyFileList)
        {
            if (!Directory.Exists(folder))
                return;

            foreach (string file in GetDatedFiles(folder, searchPattern))
            {
                DateTime fileDate = DateTime.MinValue;
                if (!GetFileDate(file, ref fileDate))
                    continue;

                DateTime sunday = GetTheWeekSunday(fileDate);
                WeeklyFileInfo week = weeklyFileList.Find(item => item.BeginAggrDateTime == sunday);
                if (week == null)
                {
                    week = new WeeklyFileInfo() { BeginAggrDateTime = sunday };
                    weeklyFileList.Add(week);
                }
                week.FileNameList.Add(file);
            }
            weeklyFileList.Sort((a, b) => DateTime.Compare(a.BeginAggrDateTime, b.BeginAggrDateTime));
        }

        /// <summary>
        /// Midnight of the Sunday that begins the week of the given day.
        /// </summary>
        public static DateTime GetTheWeekSunday(DateTime day)
        {
            return day.Date.AddDays(-(int)day.DayOfWeek);
        }

        /// <summary>
        /// Deletes the matching files dated before expireDate.
        /// </summary>
        public static void RemoveLocalFileExpire(string folder, string searchPattern, DateTime expireDate)
        {
            if (!Directory.Exists(folder))
                return;

            foreach (string file in GetDatedFiles(folder, searchPattern))
            {
                DateTime fileDate = DateTime.MinValue;
                if (GetFileDate(file, ref fileDate) && fileDate < expireDate)
                {
                    DeleteFile(file);
                }
            }
        }

        /// <summary>
        /// Deletes the matching files larger than maxLength bytes.
        /// </summary>
        public static void RemoveLocalFileLarger(string folder, string searchPattern, long maxLength)
        {
            if (!Directory.Exists(folder))
                return;

            foreach (string file in GetDatedFiles(folder, searchPattern))
            {
                try
                {
                    if (new FileInfo(file).Length > maxLength)
                    {
                        DeleteFile(file);
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// A missing file or a failed delete is ignored.
        /// </summary>
        public static void DeleteFile(string fileName)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    File.Delete(fileName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// %ProgramData%\companyFolder\dataFolder, created when missing.
        /// </summary>
        public static string GetDataFolder(string companyFolder, string dataFolder)
        {
            string folder = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), companyFolder), dataFolder);
            try
            {
                Directory.CreateDirectory(folder);
            }
            catch
            {
            }
            return folder;
        }

        /// <summary>
        /// Writes the text as UTF-8; on failure the file is not there afterwards.
        /// </summary>
        public static void GeneratePlainTextFile(string fileName, string content)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(fileName));
                File.WriteAllText(fileName, content, new UTF8Encoding(false));
            }
            catch
            {
                DeleteFile(fileName);
            }
        }

        public static bool StringToDouble(string value, ref double result)
        {
            return double.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out result);
        }

        public static bool StringToInt(string value, ref int result)
        {
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.CurrentCulture, out result);
        }

        public static bool StringToDateTime(string value, string format, ref DateTime result)
        {
            return DateTime.TryParseExact(value, format, CultureInfo.InvariantCulture, DateTimeStyles.None, out result);
        }

        /// <summary>
        /// The characters of value that match the pattern, in order.
        /// </summary>
        public static string GetUpperString(string value, string pattern)
        {
            StringBuilder sb = new StringBuilder();
            foreach (Match match in Regex.Matches(value, pattern))
            {
                sb.Append(match.Value);
            }
            return sb.ToString();
        }

        /// <summary>
        /// Tells the host that the plug-in's aggregation has finished.
        /// </summary>
        public static void PublishExecutedCommand(string pluginName, Action<string> callbackFunction)
        {
            if (callbackFunction != null)
            {
                callbackFunction(pluginName);
            }
        }

        /// <summary>
        /// Starts a background watcher over the threads in PluginThreadWatcher: a thread still
        /// running when its MillisecondsTimeout has passed since startTime is aborted and
        /// reported finished through the callback. The watcher ends when no thread is running.
        /// </summary>
        public static void AbortThreadWhenTimeOut(DateTime startTime, Action<string> callbackFunction, out Thread timerThread)
        {
            timerThread = new Thread(() =>
            {
                bool running = true;
                while (running)
                {
                    running = false;
                    foreach (KeyValuePair<string, PluginThreadEntity> plugin in PluginThreadWatcher.GetPluginThreads())
                    {
                        Thread aggrThread = plugin.Value.AggrThread;
                        if (aggrThread == null || !aggrThread.IsAlive)
                            continue;

                        if (plugin.Value.WaitForTimeout && (DateTime.Now - startTime).TotalMilliseconds >= plugin.Value.MillisecondsTimeout)
                        {
                            try
                            {
                                aggrThread.Abort();
                            }
                            catch
                            {
                            }
                            PublishExecutedCommand(plugin.Key, callbackFunction);
                        }
                        else
                        {
                            running = true;
                        }
                    }
                    if (running)
                    {
                        Thread.Sleep(1000);
                    }
                }
            });
            timerThread.IsBackground = true;
            timerThread.Name = "KT plugin timeout watcher";
            timerThread.Start();
        }

        private static IEnumerable<string> GetDatedFiles(string folder, string searchPattern)
        {
            string extension = Path.GetExtension(searchPattern);
            List<string> files = new List<string>();
            try
            {
                foreach (string file in Directory.GetFiles(folder, searchPattern, SearchOption.TopDirectoryOnly))
                {
                    if (string.Equals(Path.GetExtension(file), extension, StringComparison.OrdinalIgnoreCase))
                    {
                        files.Add(file);
                    }
                }
            }
            catch
            {
            }
            return files;
        }

        private static bool GetFileDate(string fileName, ref DateTime fileDate)
        {
            string name = Path.GetFileNameWithoutExtension(fileName);
            return name.Length >= DATE_FORMAT.Length &&
                StringToDateTime(name.Substring(name.Length - DATE_FORMAT.Length), DATE_FORMAT, ref fileDate);
        }
    }
}
