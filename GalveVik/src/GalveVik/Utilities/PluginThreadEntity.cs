using System.Threading;

namespace GalveVik.Utilities
{
    /// <summary>
    /// A plug-in's aggregation thread and how long the watcher lets it run.
    /// </summary>
    public class PluginThreadEntity
    {
        public Thread AggrThread { get; set; }

        public int MillisecondsTimeout { get; set; }

        /// <summary>
        /// True: the thread is aborted once MillisecondsTimeout has passed; false: no limit.
        /// </summary>
        public bool WaitForTimeout { get; set; }
    }
}
