/*
 * Exposes the memory compaction tool through one class that works in two modes, chosen once in the
 * constructor by the host process. Outside the admin host it holds a named-pipe duplex proxy and
 * forwards StartAnalyze, StartCompaction and Cancel to the admin host. Host callbacks arrive on
 * this same object and are relayed to LocalCallback. Inside the admin host it runs the work
 * through MemoryMechanicImpl and relays the same callbacks to the client's callback channel, taken
 * from the WCF operation context. Whether _proxy is null is the mode flag read by every operation
 * and callback method.
 */
using System;
using PELVOVANIntegrations.Tools;
using System.ServiceModel;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using JalreZa;
using JalreZa.MemoryMechanicWcf;

namespace PremiumToolsBL.MemoryMechanicWcf
{
    /// <summary>
    /// Shared creation makes MEF hand out one instance per container. ConcurrencyMode.Multiple lets
    /// the callback methods run on several threads at once, and nothing in this class serializes
    /// them.
    /// </summary>
    [Export(typeof(IMemoryOptimizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class MemoryMechanic : IMemoryOptimizer, IMemoryOptimizerCallback
    {
        /// <summary>
        /// Non-null only outside the admin process. A null value sends operations to
        /// MemoryMechanicImpl and callbacks to _context.
        /// </summary>
        MemoryMechanicProxy _proxy;
        /// <summary>
        /// Set only in the admin process, to the context of the WCF call during which this instance
        /// was built. Its callback channel reaches the client that made that call.
        /// </summary>
        OperationContext _context;

        public MemoryMechanic()
        {
            // The proxy is built with this object as its callback instance, so host callbacks land
            // in the IMemoryOptimizerCallback methods below. It is not opened here; the first call
            // through its channel opens it.
            if (WelbeLio.App.AppCore.HostProcess != WelbeLio.App.VCHostProcess.eVCAdmin)
                _proxy = new MemoryMechanicProxy(new InstanceContext(this));
            else
                _context = OperationContext.Current;
        }

        #region properties

        #region IMemoryOptimizer Members

        public string ToolName
        {
            get
            {
                return "MemoryMechanic";
            }
        }

        public string ToolDescription
        {
            get
            {
                return "Memory compactor";
            }
        }

        public string ToolBranding
        {
            get
            {
                return "Powered by talnenia";
            }
        }        

        public bool IsLicensed
        {
            get
            {                
                return true;
            }
        }

        #endregion

        #region IMemoryOptimizer Members
        /// <summary>
        /// Must be assigned before an operation starts outside the admin process, because every
        /// callback there dereferences it without a null check.
        /// </summary>
        public IMemoryOptimizerCallback LocalCallback
        {
            get;
            set;
        }
        #endregion 

        #endregion

        #region methods

        #region IMemoryOptimizer Members

        public void StartAnalyze(StringDictionary options)
        {

            if (_proxy == null)
            {
                MemoryMechanicImpl impl = MemoryMechanicImpl.GetInstance(this);
                impl.StartAnalyze(null);
            }
            else
            {
                // A proxy left closed or faulted by an earlier failure cannot carry calls, so it
                // is replaced before the call.
                PrepareProxy(ref _proxy);
                _proxy.StartAnalyze(null);
            }
        }

        public void StartCompaction(StringDictionary options)
        {
            if (_proxy == null)
            {                
                MemoryMechanicImpl impl = MemoryMechanicImpl.GetInstance(this);
                impl.StartCompaction(options);
            }
            else
            {
                PrepareProxy(ref _proxy);
                _proxy.StartCompaction(options);
            }            
        }

        public void Cancel()
        {
            if (_proxy == null)
            {
                MemoryMechanicImpl impl = MemoryMechanicImpl.GetInstance(this);
                impl.Cancel();
            }
            else
            {
                PrepareProxy(ref _proxy);
                _proxy.Cancel();
            }
        }

        #endregion

        /// <summary>
        /// The parameter shadows the field, and callers pass the field by ref, so a replacement
        /// proxy is written back into _proxy. A proxy in the Created or Opened state is kept as it
        /// is.
        /// </summary>
        private void PrepareProxy(ref MemoryMechanicProxy _proxy)
        {
            if (_proxy.State == CommunicationState.Closed ||
                _proxy.State == CommunicationState.Closing ||
                _proxy.State == CommunicationState.Faulted)
            {
                _proxy = new MemoryMechanicProxy(new InstanceContext(this));
            }
        }

        #endregion

        #region IMemoryOptimizerCallback Members

        /// <summary>
        /// Outside the admin process these callbacks come from the host over the pipe and go to
        /// LocalCallback. Inside it they come from MemoryMechanicImpl and go to the calling client.
        /// Exceptions from either path are not caught and reach the caller.
        /// </summary>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            if (_proxy != null)
            {
                LocalCallback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
            else
            {
                _context.GetCallbackChannel<IMemoryOptimizerCallback>().OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
        }

        public void OnAnalyzeComplete(string result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnAnalyzeComplete(result);
            }
            else
            {
                _context.GetCallbackChannel<IMemoryOptimizerCallback>().OnAnalyzeComplete(result);
            }
        }

        public void OnCompactionComplete(string result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnCompactionComplete(result);
            }
            else
            {
                _context.GetCallbackChannel<IMemoryOptimizerCallback>().OnCompactionComplete(result);
            }
        }

        public void OnToolStart(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolStart(tool, operation);
            }
            else
            {
                _context.GetCallbackChannel<IMemoryOptimizerCallback>().OnToolStart(tool, operation);
            }
        }

        public void OnToolEnd(ToolTypes tool, ToolOperations operation)
        {
            if (_proxy != null)
            {
                LocalCallback.OnToolEnd(tool, operation);
            }
            else
            {
                _context.GetCallbackChannel<IMemoryOptimizerCallback>().OnToolEnd(tool, operation);
            }
        }

        #endregion

    }
}
