/*
 * Runs the tool library's memory compactor behind the memory optimizer interface and relays its
 * progress to a callback supplied by the caller. Analysis and compaction run on background tasks
 * against the shared compactor, with this object passed in as its progress sink. When a task
 * finishes, its string result goes to LocalCallback, or an empty string if an exception was
 * logged. The compactor polls GetCancel to learn of Cancel requests.
 */
using System;
using PELVOVANIntegrations.Tools;
using System.Threading.Tasks;
using System.Collections.Specialized;
using ioloToolsTypeLib;

namespace JalreZa.MemoryMechanicWcf
{
    public class MemoryMechanicImpl : IMemoryOptimizer, IToolProgress
    {
        private static readonly object LockObject = new object();
        private bool _cancel;
        private static MemoryMechanicImpl _instance;
        private readonly Log.Logger _logger = Log.Logger.Instance;

        public MemoryMechanicImpl()
        {
        }

        //this class should be a singleton because we can only instantiate one implementation of IToolProgress
        public static MemoryMechanicImpl GetInstance(IMemoryOptimizerCallback callback)
        {
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new MemoryMechanicImpl();
                }
                // Each call reuses the one instance but swaps in the newest callback, so earlier
                // callers stop receiving events.
                _instance.LocalCallback = callback;

                return _instance;
            }
        }

        public IMemoryOptimizerCallback LocalCallback { get; set; }

        public void StartAnalyze(StringDictionary options)
        {
            _cancel = false;
            var task = Task<string>.Factory.StartNew(() =>
            {
                try
                {
                    return IoloSharedObjects.GetMemoryCompactor(this).StartAnalysis();
                }
                catch (Exception ex)
                {
                    _logger.Log(string.Format("Iolo Exception on MemoryMechanicImpl StartAnalyze {0}", ex.StackTrace),
                        Log.Category.Exception, Log.Priority.High);
                    return string.Empty;
                }
            });

            // The continuation reads LocalCallback when the task ends, so a GetInstance call in
            // between redirects the result. The task body catches every exception, so t.Result
            // does not throw here.
            task.ContinueWith(t => LocalCallback.OnAnalyzeComplete(t.Result));
        }

        public void StartCompaction(StringDictionary options)
        {
            _cancel = false;
            var task = Task<string>.Factory.StartNew(() =>
            {
                try
                {
                    // A missing or non-boolean deep option makes bool.Parse throw; that exception
                    // is caught below and reported as an empty result.
                    return IoloSharedObjects.GetMemoryCompactor(this).StartCompact(bool.Parse(options["deep"]));
                }
                catch (Exception ex)
                {
                    _logger.Log(string.Format("Iolo Exception on MemoryMechanicImpl StartCompaction {0}", ex.StackTrace),
                        Log.Category.Exception, Log.Priority.High);
                    return string.Empty;
                }
            });

            task.ContinueWith(t =>LocalCallback.OnCompactionComplete(t.Result));
        }

        public void Cancel()
        {
            // Cleared again when the next analysis or compaction starts.
            _cancel = true;
        }

        /// <summary>
        /// Returns the same flag for every tool and operation.
        /// </summary>
        public bool GetCancel(ioloToolsTypeLib.Tools toolId, Operations operation)
        {
            return _cancel;
        }

        public void OnToolBegin(ioloToolsTypeLib.Tools toolId, Operations operation)
        {
            LocalCallback.OnToolStart(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolEnd(ioloToolsTypeLib.Tools toolId, Operations operation)
        {
            LocalCallback.OnToolEnd(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolProgress(ioloToolsTypeLib.Tools toolId, Operations operation, int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
            // Forwards progress with the operation converted; the tool id is not passed on.
            LocalCallback.OnProgress(IoloConverters.ConvertToVcOperation(operation), overallPct, overallPct, msg, indeterminate);
        }
    }

}
