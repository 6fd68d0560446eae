/*
 * Provides one logger for the whole process, created on first use, that sends formatted messages
 * to a buffered logger and can also append lines to two local log files. Three switches are read
 * once, when the instance is built: a Logging plugin flag in an encrypted feature XML file, and
 * whether two registry values exist. Changing any of them takes a new process. The subsystem
 * filter, by contrast, is read again from the registry on every filtered call. Each message sent
 * to the buffered logger is tagged with the name of the method that called the logging method.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Xml;
using Solution.Types.Logger;
using Microsoft.Win32;
using WelbeLio;
using static WelbeLio.App.AppCore;
using WelbeLio.Localization;
using WelbeLio.Logger;
using MiteVel.Utilities.KeyUtilities;


namespace Solution.Types.Logger
{
    public class LoggerEx
    {
        /// <summary>
        /// All Trace, Info, Debug and Error output goes through this single logger; only the
        /// category and priority differ between methods.
        /// </summary>
        private readonly ILogger _log = new BufferedLogger();

        private const string RegistrySubKeyMitevel = @"SOFTWARE\Sony Corporation\VAIO Care";

        /// <summary>
        /// Master switch from the feature file; when false, every method except the two file logs
        /// returns at once.
        /// </summary>
        private readonly bool _bLoggingEnabled;

        /// <summary>
        /// True when the RuntimeLog registry value exists, whatever it holds; only
        /// DiagnosticRuntimeLog checks it.
        /// </summary>
        private readonly bool _bRunTimeLogEnabled;
        /// <summary>
        /// Works the same way for the ScriptLog value and gates only ScriptRuningLog.
        /// </summary>
        private readonly bool _bScriptLogEnabled;

        /// <summary>
        /// Bit flags, combined in the LoggingFilter registry value to enable subsystems; for
        /// example a setting of 0x11 enables InferenceEngine and Scheduler. Status, Best and
        /// INFERENCE_TRACE are aliases of InferenceEngine, not separate bits.
        /// </summary>
        [Flags]
        public enum LoggingFilter
        {
            /// <summary>
            /// Zero is contained in any setting, so a call that passes Default is never dropped by
            /// the filter.
            /// </summary>
            Default = 0,
            InferenceEngine = 0x01,
            Scheduler = 0x10,
            PowerShell = 0x100,
            EventTriggerEngine = 0x1000,
            Status = InferenceEngine,
            Best = InferenceEngine,
            INFERENCE_TRACE = InferenceEngine
        }


        /// <summary>
        /// The static constructor runs once, on first access to NestedInstance, so the logger is
        /// built on the first read of Instance and only one is ever made.
        /// </summary>
        private static class NestedLoggerEx
        {
            #region Static props
            public static LoggerEx NestedInstance { get; private set; }
            #endregion

            #region Class Constructor
            static NestedLoggerEx()
            {
                NestedInstance = new LoggerEx();
            }
            #endregion
        }


        /// <summary>
        /// Private, so Instance is the only way to get the logger; each of the three reads falls
        /// back to false when it fails.
        /// </summary>
        private LoggerEx()
        {
            _bLoggingEnabled = LoggingEnabled();
            _bRunTimeLogEnabled = RuntimeLogEnable();
            _bScriptLogEnabled = ScriptLogEnabled();
        }

        /// <summary>
        /// Singleton properties to instantiate Logger Instance
        /// </summary>
        public static LoggerEx Instance
        {
            get
            {
                return NestedLoggerEx.NestedInstance;
            }
        }

        /// <summary>
        /// Writes verbose informaiton logging
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="data">Object array</param>
        public void Trace(String message, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            // Arguments are formatted only when some are given, so a message that contains braces
            // but has no arguments is logged as it is instead of throwing from string.Format.
            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Info, Priority.Lowest);
        }

        /// <summary>
        /// Writes verbose informaiton logging with target subsystem filter
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="filter">Subsystem filter</param>
        /// <param name="data">Object array</param>
        public void Trace(String message, LoggingFilter filter = LoggingFilter.Default, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            // A call that passes a LoggingFilter as the second argument binds to this overload;
            // the message is dropped unless every bit of that filter is enabled in the registry
            // setting.
            if (CheckLoggingFilter(filter))
                return;

            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Info, Priority.Lowest);
        }

        /// <summary>
        /// Writes informaitonal logging
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="data">Object array</param>
        public void Info(String message, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            // Uses the same category and priority as Trace, so the two give identical entries.
            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Info, Priority.Lowest);
        }

        /// <summary>
        /// Writes informaitonal logging with target subsystem filter
        /// </summary>
        /// <param name="message">Message</param>
        /// <param name="filter">Subsystem filter</param>
        /// <param name="data">Object array</param>
        public void Info(String message, LoggingFilter filter = LoggingFilter.Default, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            if (CheckLoggingFilter(filter))
                return;

            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Info, Priority.Lowest);
        }

        public void Debug(String message, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            // Debug entries use the Debug category at medium priority.
            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Debug, Priority.Medium);
        }

        public void Debug(String message, LoggingFilter filter = LoggingFilter.Default, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            if (CheckLoggingFilter(filter))
                return;

            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Debug, Priority.Medium);
        }

        /// <summary>
        /// The exception must not be null. Its message and stack trace go out as two entries, then
        /// inner exceptions are logged recursively with Default, so only the outermost exception is
        /// checked against the filter.
        /// </summary>
        public void Error(Exception exception, LoggingFilter filter = LoggingFilter.Default)
        {
            if (!_bLoggingEnabled)
                return;

            if (CheckLoggingFilter(filter))
                return;

            _log.Log(InjectCaller(exception.Message), Category.Emergency, Priority.Medium);
            _log.Log(InjectCaller(exception.StackTrace), Category.Emergency, Priority.Medium);

            if (exception.InnerException != null)
            {
                Error(exception.InnerException, LoggingFilter.Default);
            }
        }

        /// <summary>
        /// Unlike the overload that takes a filter, this one logs whatever the registry filter
        /// holds.
        /// </summary>
        public void Error(string message, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Emergency, Priority.Medium);
        }

        public void Error(string message, LoggingFilter filter = LoggingFilter.Default, params object[] data)
        {
            if (!_bLoggingEnabled)
                return;

            if (CheckLoggingFilter(filter))
                return;

            _log.Log(InjectCaller(data.Length > 0 ? string.Format(message, data) : message), Category.Emergency, Priority.Medium);
        }

        /// <summary>
        /// The filter argument is never checked here; the message is logged first, then the whole
        /// exception chain through Error.
        /// </summary>
        public void ErrorException(string message, Exception exception, LoggingFilter filter = LoggingFilter.Default)
        {
            if (!_bLoggingEnabled)
                return;

            _log.Log(InjectCaller(message), Category.Emergency, Priority.Medium);
            Error(exception, LoggingFilter.Default);
        }

        /// <summary>
        /// Ignores the master switch and is gated only by RuntimeLog. Each call opens the file to
        /// append with no sharing, so if another writer holds it the open fails and the line is
        /// lost without notice.
        /// </summary>
        public void DiagnosticRuntimeLog(String text)
        {
            if (!_bRunTimeLogEnabled)
                return;

            try
            {
                var fs = new FileStream(@"C:\ProgramData\Sony Corporation\VAIO Care\Runtime.log", FileMode.Append, FileAccess.Write, FileShare.None);
                var streamWriter = new StreamWriter(fs);

                // The prefix is the local time plus its millisecond part; text "done" written at
                // 123 ms becomes "[<time>:123]:done" followed by CRLF.
                var pszText = String.Format("[{0}]:", DateTime.Now + ":" + DateTime.Now.Millisecond);
                pszText += text;

                streamWriter.Write(pszText);
                streamWriter.Write("\r\n");

                streamWriter.Flush();
                streamWriter.Close();
            }
            catch
            {
                // May due to file open permission deny
            }
        }

        /// <summary>
        /// Uses the same line format and silent failure as DiagnosticRuntimeLog, but is gated by
        /// ScriptLog and writes to a separate file.
        /// </summary>
        public void ScriptRuningLog(String text)
        {
            if (!_bScriptLogEnabled)
                return;

            try
            {
                var fs = new FileStream(@"C:\ProgramData\Sony Corporation\VAIO Care\ScriptResut.log", FileMode.Append, FileAccess.Write, FileShare.None);
                var streamWriter = new StreamWriter(fs);

                var pszText = String.Format("[{0}]:", DateTime.Now + ":" + DateTime.Now.Millisecond);
                pszText += text;

                streamWriter.Write(pszText);
                streamWriter.Write("\r\n");

                streamWriter.Flush();
                streamWriter.Close();
            }
            catch
            {
                // May due to file open permission deny
            }
        }

        /// <summary>
        /// Frame 0 is this method and frame 1 the public logging method, so frame 2 is the code
        /// that called the logger.
        /// </summary>
        private string InjectCaller(string message)
        {
            var st = new StackTrace(true);
            var actualCaller = st.GetFrames();

            if (actualCaller == null)
                return message;

            var caller = actualCaller[2].GetMethod();

            if (caller == null)
                return message;

            var callerName = string.Empty;
            if (caller.DeclaringType != null)
                callerName = caller.DeclaringType.FullName;

            // The message is left-aligned in a 120-character field so caller names line up;
            // "Started" from A.Worker.Run becomes "Started", 113 spaces, then ": A.Worker.Run".
            return string.Format("{0, -120}: {1}.{2}", message, callerName, caller.Name);
        }

        private bool LoggingEnabled()
        {
            var loggingEnabled = false;

            try
            {
                // Load F2M configuration file
                var servText = ApplicationService.GetInstanceOf<ILocalizationSupport>();

                // The path is the application base directory, then the language path from the
                // localization service, then Features.xml.
                var featureFile = AppDomain.CurrentDomain.BaseDirectory;
                featureFile = Path.Combine(featureFile, servText.GetLangPath());
                featureFile = Path.Combine(featureFile, "Features.xml");

                if (File.Exists(featureFile))
                {
                    var ms = new MemoryStream();
                    // The file is decrypted into memory and read as XML from there, not parsed
                    // straight from disk.
                    Aes.DecryptFile(featureFile, ref ms);
                    var sr = new StreamReader(ms);
                    var xr = XmlReader.Create(sr);

                    var attName = string.Empty;
                    // Every Plugin element is checked; if several are named Logging in any case,
                    // the last one with a non-blank Enabled value decides.
                    while (xr.Read())
                    {
                        if (xr.Name == "Plugin")
                        {
                            try
                            {
                                attName = xr["Name"];
                                // bool.Parse accepts only true or false in any case; other text
                                // throws, is caught below and leaves the earlier value in place.
                                if (!string.IsNullOrWhiteSpace(attName) && attName.ToUpperInvariant().Equals("LOGGING") && !string.IsNullOrWhiteSpace(xr["Enabled"]))
                                    loggingEnabled = bool.Parse(xr["Enabled"]);
                            }
                            catch (Exception e)
                            {
                                // This runs while the constructor is still working, before
                                // _bLoggingEnabled is assigned, so that flag is still false and
                                // this call writes nothing.
                                ErrorException("Failed to read feature", e);
                            }
                        }
                    }

                    xr.Close();
                    sr.Close();
                }
            }
            catch
            {
                // Most likely the F2M xml file not found
                loggingEnabled = false;
            }

            return loggingEnabled;
        }

        private bool RuntimeLogEnable()
        {
            bool rtEnabled = false;

            try
            {
                // Opened read-only; a missing key or value leaves runtime logging off, and so does
                // any exception, such as denied access.
                RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistrySubKeyMitevel, false);
                if (key != null)
                {
                    // Only the presence of the value counts; a value of 0 still turns the log on.
                    object obj = key.GetValue(@"RuntimeLog");
                    if (obj != null)
                    {
                        rtEnabled = true;
                    }
                    key.Close();
                }
            }
            catch
            {
                // May due to file open permission deny
            }

            return rtEnabled;
        }

        /// <summary>
        /// Uses the same presence check as RuntimeLogEnable, applied to the ScriptLog value.
        /// </summary>
        private bool ScriptLogEnabled()
        {
            bool enabled = false;

            try
            {
                RegistryKey key = Registry.LocalMachine.OpenSubKey(RegistrySubKeyMitevel, false);
                if (key != null)
                {
                    object obj = key.GetValue(@"ScriptLog");
                    if (obj != null)
                    {
                        enabled = true;
                    }
                    key.Close();
                }
            }
            catch
            {
                // May due to file open permission deny
            }

            return enabled;
        }

        /// <summary>
        /// Returns true when the message should be dropped. With setting 0x11 and filter PowerShell
        /// (0x100), 0x11 &amp; 0x100 is 0, not 0x100, so true; with Scheduler (0x10) the AND equals
        /// the filter, so the message is logged.
        /// </summary>
        private static bool CheckLoggingFilter(LoggingFilter filter)
        {
            // The registry is read on every filtered call, so a change to LoggingFilter takes
            // effect without a restart.
            LoggingFilter filterEnable = GetLoggingRegistrySetting();

            return !((filterEnable & filter) == filter);
        }

        private static LoggingFilter GetLoggingRegistrySetting()
        {
            LoggingFilter filterEnable = LoggingFilter.Default;
            try
            {
                var key = Registry.LocalMachine.OpenSubKey(RegistrySubKeyMitevel, false);
                if (key != null)
                {
                    var obj = key.GetValue(@"LoggingFilter");
                    if (obj != null)
                    {
                        // Convert.ToInt32 accepts a DWORD or a numeric string; anything it can't
                        // convert throws, the setting stays Default, and every call with a
                        // non-Default filter is then dropped.
                        filterEnable = (LoggingFilter)(Convert.ToInt32(obj));
                    }
                    key.Close();
                }
            }
            catch
            {
                // May due to file open permission deny
            }

            return filterEnable;
        }
    }
}
