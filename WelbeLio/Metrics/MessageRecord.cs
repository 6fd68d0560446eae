using System;
using System.Globalization;
using System.IO;

namespace WelbeLio.Metrics
{
    /// <summary>
    /// Appends a time-stamped line to a named record file in the common application data folder.
    /// Recording never breaks the caller.
    /// </summary>
    public static class MessageRecord
    {
        public const string AppStatistics = "AppStatistics";

        public static void WriteLog(string recordName, string message)
        {
            try
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WelbeLio");
                Directory.CreateDirectory(folder);
                File.AppendAllText(Path.Combine(folder, recordName + ".log"),
                    DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture) + "|" + message + Environment.NewLine);
            }
            catch (IOException)
            {
            }
            catch (UnauthorizedAccessException)
            {
            }
        }
    }
}
