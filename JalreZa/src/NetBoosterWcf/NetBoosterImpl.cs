/*
 * Runs the shared NetBooster tool on pool threads for the network optimizer service and reports
 * back through LocalCallback. StartOptimize and StartAnalyze map the connection type, hand this
 * object to the tool as its progress sink, and signal completion in a continuation. While the tool
 * runs, it calls the IToolProgress members, whose tool and operation values are converted by
 * IoloConverters before being forwarded. It also polls GetCancel, which reads the flag that Cancel
 * sets and each Start method clears.
 */
using System;
using PELVOVANIntegrations.Tools;
using System.Threading.Tasks;
using System.Collections.Specialized;
using System.Runtime.InteropServices;
using ioloToolsTypeLib;

namespace JalreZa.NetBoosterWcf
{
    /// <summary>
    /// Unlike MemoryMechanicImpl, there is one instance per callback. The shared NetBooster stays
    /// bound to the first instance created.
    /// </summary>
    public class NetBoosterImpl : INetworkOptimizer, IToolProgress
    {
        /// <summary>
        /// Set by Cancel and the Start methods on the caller's thread, and read by the tool through
        /// GetCancel while work runs on a pool thread.
        /// </summary>
        private bool _cancel;

        /// <summary>
        /// The setter is public, so notifications go to whatever callback the property holds when
        /// they fire, not necessarily the one given to the constructor.
        /// </summary>
        public INetworkOptimizerCallBack LocalCallback { get; set; }
        private readonly Log.Logger _logger = Log.Logger.Instance;

        public NetBoosterImpl(INetworkOptimizerCallBack callback)
        {
            LocalCallback = callback;
        }

        #region INetworkOptimizer

        public void StartOptimize(NetworkConnectionTypes type,  StringDictionary options)
        {
            _cancel = false;
            // The work runs on a pool thread, so StartOptimize returns before optimization
            // finishes.
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    // Failures are only logged, and the completion callback still fires.
                    IoloSharedObjects.GetNetBooster(this).StartOptimization(ConvertToIoloNetworkConnectionType(type), null);
                }
                catch (Exception ex)
                {
                    _logger.Log(string.Format("Iolo Exception on NetBoosterImpl StartOptimize {0}", ex.StackTrace),
                        Log.Category.Exception, Log.Priority.High);
                }
            });
            // The body catches every exception, so this continuation also runs after a failure, on
            // a pool thread.
            task.ContinueWith(t => LocalCallback.OnOptimizeComplete());
        }

        public void StartAnalyze(NetworkConnectionTypes type, StringDictionary options)
        {
            _cancel = false;
            // The task result is the tool's SettingsOptimized answer for the converted connection
            // type.
            var task = Task<bool>.Factory.StartNew(() =>
            {
                try
                {
                    return IoloSharedObjects.GetNetBooster(this).SettingsOptimized(ConvertToIoloNetworkConnectionType(type));
                }
                catch (COMException ex)
                {
                    _logger.Log(string.Format("Iolo Exception on NetBoosterImpl StartAnalyze {0}", ex.StackTrace), Log.Category.Exception, Log.Priority.High);
                    // A COM failure reports false, the same result as settings not optimized.
                    return false;
                }
                catch (Exception ex)
                {
                    _logger.Log(string.Format("Iolo Exception on NetBoosterImpl StartAnalyze {0}", ex.StackTrace), Log.Category.Exception, Log.Priority.High);
                    return false;
                }
            });

            // Both catch blocks return false, so t.Result holds false after a failure instead of
            // rethrowing.
            task.ContinueWith(t => LocalCallback.OnAnalyzeComplete(t.Result));
        }

        #endregion

        #region IToolProgress Members

        public void Cancel()
        {
            // The flag stays set until the next operation starts.
            _cancel = true;
        }

        public bool GetCancel(ioloToolsTypeLib.Tools toolId, Operations operation)
        {
            // toolId and operation are ignored, and one flag covers whatever is running.
            return _cancel;
        }

        public void OnToolBegin(ioloToolsTypeLib.Tools toolId, Operations operation)
        {
            // For example, the NetBooster tool maps to TimerIcon, and an operation without a case
            // maps to Unknown.
            LocalCallback.OnToolStart(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolEnd(ioloToolsTypeLib.Tools toolId, Operations operation)
        {
            LocalCallback.OnToolEnd(IoloConverters.ConvertToVcTool(toolId), IoloConverters.ConvertToVcOperation(operation));
        }

        public void OnToolProgress(ioloToolsTypeLib.Tools toolId, Operations operation,
                                   int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
            // currentTaskPct is ignored. The overall percentage fills both progress values.
            LocalCallback.OnProgress(IoloConverters.ConvertToVcOperation(operation), overallPct, overallPct, msg, indeterminate);
        }

        #endregion

        public NetConnectionType ConvertToIoloNetworkConnectionType(NetworkConnectionTypes vcType)
        {
            // Values without a case map to ethernet.
            NetConnectionType iolotype = NetConnectionType.ethernet; ;
            switch (vcType)
            {
                case NetworkConnectionTypes.ethernet:
                    iolotype = ioloToolsTypeLib.NetConnectionType.ethernet;
                    break;
                case NetworkConnectionTypes.wi_Fi:
                    iolotype = ioloToolsTypeLib.NetConnectionType.wi_Fi;
                    break;
                // The combined suite value maps to the tool's both value.
                case NetworkConnectionTypes.Ethernet_WiFi:
                    iolotype = ioloToolsTypeLib.NetConnectionType.both;
                    break;
            }

            return iolotype;
        }
    }
}
