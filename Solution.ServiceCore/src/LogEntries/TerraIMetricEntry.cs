/*
 * Subclasses supply an Id and optionally an Outcome. ToMetricEntry maps these into a Terra
 * BaseMetricEntry whose only extension key is the problem-set version. Logging runs on the thread
 * pool, and each task is held in one static list shared by every subclass until a wait drains it.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using WelbeLio.APIs;
using WelbeLio.Metrics;

namespace Solution.ServiceCore.LogEntries
{
    /// <summary>
    /// A knowledge-engine metric. LogItem hands valid entries to the metrics logs in the
    /// background; WaitTillMetricsComplete blocks until every entry handed over so far is logged.
    /// </summary>
    public abstract class TerraIMetricEntry
    {
        /// <summary>
        /// Guarded by locking the list itself, since LogItem and WaitTillMetricsComplete may run on
        /// different threads.
        /// </summary>
        private static readonly List<Task> Pending = new List<Task>();

        public int ProblemSetVersion { get; set; }

        protected abstract string Id { get; }

        protected virtual string Outcome
        {
            get { return null; }
        }

        public virtual bool IsValid()
        {
            return !string.IsNullOrWhiteSpace(Id);
        }

        public BaseMetricEntry ToMetricEntry()
        {
            var entry = new BaseMetricEntry
            {
                Area = "Terra",
                Function = Id,
                Action = GetType().Name,
                Result = Outcome,
                AggregationType = AggregationType.EventTypeAggregation
            };
            // Always added, so an unset ProblemSetVersion of 0 still logs the key "0".
            entry.ExtensionKeys.Add(ProblemSetVersion.ToString());
            return entry;
        }

        public static void LogItem(TerraIMetricEntry item)
        {
            if (item == null || !item.IsValid())
                return;

            // Built on the caller's thread, so changes made to the item after this call do not
            // reach the logged entry.
            var entry = item.ToMetricEntry();
            lock (Pending)
            {
                Pending.Add(Task.Run(() => MetricsController.LogItem(entry, false)));
            }
        }

        public static void WaitTillMetricsComplete()
        {
            Task[] tasks;
            lock (Pending)
            {
                tasks = Pending.ToArray();
                // Entries logged after this snapshot are not waited for; if any task faulted,
                // Task.WaitAll throws an AggregateException.
                Pending.Clear();
            }
            Task.WaitAll(tasks);
        }
    }
}
