namespace WelbeLio.Logger
{
    /// <summary>
    /// Writes log entries to the process log file.
    /// </summary>
    public interface ILogger
    {
        /// <summary>
        /// Adds an entry to the log.
        /// </summary>
        /// <param name="message">Message text</param>
        /// <param name="category">Category of the entry</param>
        /// <param name="priority">Priority of the entry</param>
        void Log(string message, Category category, Priority priority);

        /// <summary>
        /// Sets the file name of the log; it is a name only, not a path.
        /// </summary>
        /// <param name="logName">Log file name</param>
        void SetLogName(string logName);
    }
}
