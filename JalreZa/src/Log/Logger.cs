/*
 * Buffers log lines in memory and appends them to a log file in a folder resolved from a
 * known-folder id. Exceptions and high-priority entries are written right away; all other entries
 * are written by a one-shot timer. A single lazily created instance is shared, and one lock guards
 * the buffer, the file name, the retry counter and the timer; a failed write takes that lock again
 * re-entrantly when it logs its own error. On creation the logger queues a start marker and trims
 * the existing file once it reaches 5 MB.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Timers;

namespace JalreZa.Log
{
    

    public class Logger
    {
        private const int RETRY_DELAY_TIMER_SECONDS = 5;
        private const int RETRY_COUNT_MAX = 5;
        private const int WRITE_TIMER_SECONDS = 30;
        /// <summary>
        /// The size threshold for trimming. ShrinkLogFileSize also divides the file size by it to
        /// decide how many lines to drop.
        /// </summary>
        private const int FILE_SIZE = 0x500000; //5MB

        // Private variables
        private readonly StringBuilder _logBuffer;
        private readonly System.Timers.Timer _writeTimer;
        private readonly object _lockObject;
        private int _retryCount;
        private readonly string _logFolder;

        // Singleton sync object
        static object _syncRoot = new Object();
        private static volatile Logger _Instance;

        private string _logFile;

        #region Singleton

        /// <summary>
        /// Uses double-checked locking, and the volatile field makes the published instance visible
        /// to other threads. The setter replaces the instance without taking the lock.
        /// </summary>
        public static Logger Instance
        {
            [System.Diagnostics.DebuggerStepThrough]
            get
            {
                if (_Instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new Logger();
                        }
                    }
                }

                return _Instance;
            }
            set { _Instance = value; }
        }

        [DllImport("Shell32.dll")]
        private static extern int SHGetKnownFolderPath([MarshalAs(UnmanagedType.LPStruct)] Guid rfid, uint dwFlags, IntPtr hToken, out IntPtr pszPath);

        private Logger()
        {
            _lockObject = new object();

            _logBuffer = new StringBuilder();

            _writeTimer = new System.Timers.Timer();
            // One-shot: each Start schedules a single write, and only a later Log call restarts
            // the timer.
            _writeTimer.AutoReset = false;
            _writeTimer.Elapsed += WriteTimerElapsed;
            _writeTimer.Interval = WRITE_TIMER_SECONDS*1000;

            // If the folder lookup fails, GetPathById returns an empty string and the combined
            // path stays relative.
            _logFolder = Path.Combine(GetPathById(new Guid("62AB5D82-FDC1-4DC3-A9DD-070D1D495D97")), @"Sony Corporation\VAIO Care\");            

            LogFile = "CheckIoloItems.log";

            // Runs after LogFile is set, because the trim step needs the file name and only sees
            // the marker while it is still in the buffer.
            SetNewExecutionMarker();
        }

        public string LogFile
        {
            get { return _logFile; }
            // Any extension is replaced with .log; for example, trace.txt becomes trace.log, and
            // trace also becomes trace.log.
            set
            {
                lock (_lockObject)
                {
                    _logFile = Path.ChangeExtension(value, ".log");
                }
            }
        }

        #endregion

        #region SetNewExecutionMarker

        // Place a line to mark some execution
        private void SetNewExecutionMarker()
        {
            _logBuffer.AppendLine("");
            _logBuffer.AppendLine("");
            _logBuffer.AppendLine("___________________________________________APPLICATION STARTED__________________________________________________");
            _logBuffer.AppendLine("");
            ShrinkLogFileSize();
        }

        #endregion

        #region Log

        //finalizer, placeholder just in case
        ~Logger()
        {
            try
            {
                Flush();
            }
            catch (Exception)
            {
                //a finalizer is a bad place to log anything since it might not run in main thread
                //we can create a log in std temp folder if a finalizer actually runs
            }
        }

        /// <summary>
        /// Every entry is first appended under the lock. Exception or high-priority entries are
        /// written at once if the last write succeeded; after 1 to 4 failed writes they wait 5
        /// seconds, and after 5 or more they wait 30. Other entries start the 30-second timer only
        /// if it is not already running, so a burst of them shares one write.
        /// </summary>
        public void Log(string message, Category category, Priority priority)
        {
            lock (_lockObject)
            {
                _logBuffer.AppendLine(string.Format("[{0}]:Category-{2}:Priority-{3}:{1}", DateTime.Now, message, category, priority));

                //High priority messages are forced to be written synchronously
                //as they also affect program execution
                if (category == Category.Exception || priority == Priority.High)
                {
                    if (_retryCount > 0)
                    {
                        if (_retryCount >= RETRY_COUNT_MAX)
                        {
                            _writeTimer.Interval = WRITE_TIMER_SECONDS * 1000;
                            _writeTimer.Start();
                        }
                        else
                        {
                            _writeTimer.Interval = RETRY_DELAY_TIMER_SECONDS*1000;
                            _writeTimer.Start();
                        }
                    }
                    else
                        WriteLog();
                }
                else
                {
                    if (!_writeTimer.Enabled)
                        _writeTimer.Start();
                }
            }
        }

        public void Flush()
        {
            WriteLog();
        }

        #endregion

        #region public accessor

        /// <summary>
        /// Rejects rooted paths, because the name is combined with the log folder, and then trims
        /// the renamed file. The trim only acts while the start marker is still unwritten in the
        /// buffer.
        /// </summary>
        public void SetLogName(string logName)
        {
            if (Path.IsPathRooted(logName))
                throw new ArgumentException("Log name must be a filename, not a full path!", "logName");

            LogFile = logName;
            // This is an overkill but it is cleaner and simpler if it is done here
            ShrinkLogFileSize();
        }

        #endregion
        
        /// <summary>
        /// Asks the shell for a known folder. On success it copies the returned wide string and
        /// frees the shell-allocated memory with FreeCoTaskMem; otherwise it returns an empty
        /// string.
        /// </summary>
        private string GetPathById(Guid rfid)
        {
            var pszPath = IntPtr.Zero;

            if (SHGetKnownFolderPath(rfid, 0, IntPtr.Zero, out pszPath) == 0)
            {
                string appDataPath = Marshal.PtrToStringUni(pszPath);

                Marshal.FreeCoTaskMem(pszPath);

                return appDataPath;
            }

            return string.Empty;
        }

        #region Private methods

        private void WriteTimerElapsed(object sender, ElapsedEventArgs e)
        {
            WriteLog();
        }

        /// <summary>
        /// Stops the timer first so that a pending tick does not write again right afterwards. On
        /// success the buffer is cleared only after the text has been flushed to disk, and the
        /// retry counter and normal interval are restored.
        /// </summary>
        private void WriteLog()
        {
            lock (_lockObject)
            {
                _writeTimer.Stop();
                
                //file ops go here...
                try
                {
                    var logFilePart = Path.Combine(_logFolder, LogFile);
                    using(var sw = File.AppendText(logFilePart))
                    {
                        sw.Write(_logBuffer.ToString());
                        sw.Flush();
                        _logBuffer.Clear();
                        _retryCount = 0;
                        _writeTimer.Interval = WRITE_TIMER_SECONDS * 1000;
                    }
                }
                catch (Exception ex)
                {
                    // The counter is raised before the error is logged, so the re-entrant Log call
                    // sees a non-zero count and schedules a retry instead of calling WriteLog
                    // again. The lock is re-entrant, so this does not deadlock.
                    _retryCount++;
                    Log(ex.Message, Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Only acts while the buffer still holds the start marker, which in practice means right
        /// after construction or before the first write. Each pass trims the file if it is at least
        /// 5 MB, for up to five passes.
        /// </summary>
        private void ShrinkLogFileSize()
        {
            try
            {
                var logFilePart = Path.Combine(_logFolder, LogFile);
                var newBufffer = _logBuffer.ToString();

                // This section is just checking if the buffer has the right marker
                // This dummy condition must be here, to restrict the usage of the log to our specific plugin
                if (newBufffer.Contains("___________________________________________APPLICATION STARTED__________________________________________________"))
                {
                    for (int i = 0; i < RETRY_COUNT_MAX; i++)
                    {
                        long fileSize = 0;
                        long linesToRemove = 0;
                        if (!File.Exists(logFilePart))
                            break;

                        var allLines = File.ReadAllLines(logFilePart);
                        var numberOfLines = allLines.Length;
                        var fi = new FileInfo(logFilePart);
                        fileSize = fi.Length;
                        if (fileSize < FILE_SIZE)
                            break;
                        // The quotient of the file size by 5 MB sets the share of lines to drop: a
                        // quotient of 1 or 2 drops half the lines, and 3 drops a third. For 1000
                        // lines at 16 MB the quotient is 3, so linesToRemove is 333.
                        fileSize /= FILE_SIZE;
                        if (1 == fileSize)
                            linesToRemove = numberOfLines/2;
                        else
                            linesToRemove = numberOfLines/fileSize;
                        var allMyLines = new StringBuilder();
                        var currentLine = 0;
                        var lines = File.ReadAllLines(logFilePart);
                        foreach (var line in lines)
                        {
                            // The line that brings the counter up to linesToRemove is kept, so
                            // with a value of 500 the first 499 lines are dropped. With 0, every
                            // line is kept.
                            if (currentLine < linesToRemove)
                                currentLine++;
                            if (currentLine >= linesToRemove)
                            allMyLines.AppendLine(line);
                        }
                        File.WriteAllText(logFilePart, allMyLines.ToString());

                        var fi2 = new FileInfo(logFilePart);
                        fileSize = fi2.Length;
                        if (fileSize < FILE_SIZE)
                            break;
                    }

                }
            } // If there is any problems in the code above in the try block just ignore it
            catch (Exception)
            {
            };
        }

        #endregion

    }
}
