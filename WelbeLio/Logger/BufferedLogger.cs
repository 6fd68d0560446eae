/*
 * Log appends a formatted line to the static buffer under a static lock, then either flushes at
 * once through WriteLog or arms the one-shot timer. WriteLog runs from Log, from the timer's
 * Elapsed event and at process exit. A failed write keeps the buffer, and the retry counter sets
 * the timer to shorter or longer waits until a write succeeds.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Timers;

namespace WelbeLio.Logger
{
    /// <summary>
    /// Process-wide buffered logger. All instances share one buffer and one log file under
    /// %ProgramData%\Sony Corporation\PELVOVAN Care, named after the program until SetLogName.
    /// Entries are written within 30 s; exception and error categories and High or Critical
    /// priorities are written at once, unless earlier writes failed and a retry is pending.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BufferedLogger : ILogger
    {
        private const int WRITE_TIMER_SECONDS = 30;
        /// <summary>
        /// After a failed write the next try comes after 5 s; from the fifth consecutive failure
        /// on, it comes every 30 s.
        /// </summary>
        private const int RETRY_DELAY_TIMER_SECONDS = 5;
        private const int RETRY_COUNT_MAX = 5;

        private static readonly object _lockObject = new object();
        private static readonly StringBuilder _logBuffer = new StringBuilder();
        /// <summary>
        /// One-shot timer: WriteLog stops it, and after a failure WriteLog starts it again.
        /// </summary>
        private static readonly Timer _writeTimer;
        private static readonly string _logFolder;
        /// <summary>
        /// Not readonly because SetLogName swaps it; entries still buffered go to the new name on
        /// the next write.
        /// </summary>
        private static string _logFile;
        /// <summary>
        /// Counts consecutive failed writes; zero means the last write, if any, succeeded.
        /// </summary>
        private static int _retryCount;

        static BufferedLogger()
        {
            _logFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sony Corporation", "PELVOVAN Care");
            var entryAssembly = Assembly.GetEntryAssembly();
            // Example: an entry assembly named Tray gives Tray.log; without a managed entry
            // assembly the process name is used.
            _logFile = (entryAssembly != null ? entryAssembly.GetName().Name : Process.GetCurrentProcess().ProcessName) + ".log";

            _writeTimer = new Timer();
            _writeTimer.AutoReset = false;
            _writeTimer.Interval = WRITE_TIMER_SECONDS * 1000;
            _writeTimer.Elapsed += (sender, e) => WriteLog();

            // Flushes whatever is still buffered when the process exits normally.
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => WriteLog();
        }

        public void Log(string message, Category category, Priority priority)
        {
            lock (_lockObject)
            {
                // Line format is [time]:Category-X:Priority-Y:message, with the time in the
                // current culture's format.
                _logBuffer.AppendLine(string.Format("[{0}]:Category-{2}:Priority-{3}:{1}", DateTime.Now, message, category, priority));

                if (category == Category.Exception || category == Category.Error || category == Category.Emergency || priority >= Priority.High)
                {
                    // While writes are failing, an urgent entry is not written at once; it arms
                    // the retry timer at the current retry spacing.
                    if (_retryCount > 0)
                    {
                        _writeTimer.Interval = (_retryCount >= RETRY_COUNT_MAX ? WRITE_TIMER_SECONDS : RETRY_DELAY_TIMER_SECONDS) * 1000;
                        _writeTimer.Start();
                    }
                    else
                    {
                        // Called inside the lock; the lock is re-entrant, so WriteLog takes it
                        // again on the same thread.
                        WriteLog();
                    }
                }
                else if (!_writeTimer.Enabled)
                {
                    // Started only when idle, so the 30 s count runs from the first unflushed
                    // entry: entries at 0 s and 20 s are both written at 30 s.
                    _writeTimer.Start();
                }
            }
        }

        public void SetLogName(string logName)
        {
            if (Path.IsPathRooted(logName))
                throw new ArgumentException("Log name must be a filename, not a full path!", "logName");

            lock (_lockObject)
            {
                _logFile = logName;
            }
        }

        private static void WriteLog()
        {
            lock (_lockObject)
            {
                // Stopping first means a flush from Log or from process exit cancels any pending
                // timed write.
                _writeTimer.Stop();

                if (_logBuffer.Length == 0)
                    return;

                try
                {
                    // The folder is created on every write, so removing it between writes does not
                    // stop logging.
                    Directory.CreateDirectory(_logFolder);
                    using (var sw = File.AppendText(Path.Combine(_logFolder, _logFile)))
                    {
                        sw.Write(_logBuffer.ToString());
                    }

                    // Cleared only after a successful write, so a failure loses nothing and the
                    // whole buffer is tried again.
                    _logBuffer.Clear();
                    _retryCount = 0;
                    _writeTimer.Interval = WRITE_TIMER_SECONDS * 1000;
                }
                catch (Exception)
                {
                    // Example: the third failure in a row sets a 5 s wait; the fifth and later
                    // failures set 30 s.
                    _retryCount++;
                    _writeTimer.Interval = (_retryCount >= RETRY_COUNT_MAX ? WRITE_TIMER_SECONDS : RETRY_DELAY_TIMER_SECONDS) * 1000;
                    _writeTimer.Start();
                }
            }
        }
    }
}
