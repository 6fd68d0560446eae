/*
 * Exposes the network optimization tool through one class with two modes, chosen in the
 * constructor by the host process. In a client process it forwards StartAnalyze, StartOptimize and
 * Cancel through a named-pipe duplex proxy to the admin host and relays the host's callbacks to
 * LocalCallback. In the admin host it runs each request on a NetBoosterImpl built for that call.
 * There it relays callbacks to the client's callback channel from the WCF operation context. A
 * null _proxy marks admin-host mode for every operation and callback method.
 */
using System;
using System.Linq;
using JalreZa;
using JalreZa.NetBoosterWcf;
using System.ServiceModel;
using PELVOVANIntegrations.Tools;
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using WelbeLio.App;

namespace PremiumToolsBL.NetBoosterWcf
{
    /// <summary>
    /// ConcurrencyMode.Single makes WCF deliver callbacks to this object one at a time.
    /// </summary>
    [Export(typeof(INetworkOptimizer))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Single, IncludeExceptionDetailInFaults = true)]
    public class NetBooster : TalneniaBase, INetworkOptimizer, INetworkOptimizerCallBack
    {
        NetBoosterProxy _proxy;
        OperationContext _context;

        public NetBooster()
        {
            // Building the proxy with this object as callback instance routes host callbacks into
            // the methods below. The proxy is opened by its first call.
            if (AppCore.HostProcess != WelbeLio.App.VCHostProcess.eVCAdmin)
                _proxy = new NetBoosterProxy(new InstanceContext(this));
            else 
            {
                // OperationContext.Current is the context of the WCF call that created this
                // instance and is null outside a call. The callback methods rely on it in this
                // mode.
                _context = OperationContext.Current;            
            }
        }

        /// <summary>
        /// Replaces a closed, closing or faulted proxy. Because the caller passes the field by ref,
        /// the new proxy is stored back in _proxy; a Created or Opened proxy is kept.
        /// </summary>
        private void PrepareProxy(ref NetBoosterProxy _proxy)
        {
            if (_proxy.State == CommunicationState.Closed ||
                _proxy.State == CommunicationState.Closing ||
                _proxy.State == CommunicationState.Faulted)
            {
                _proxy = new NetBoosterProxy(new InstanceContext(this));
            }
        }

        #region INetworkOptimizer Members

        /// <summary>
        /// Must be set before work starts in a client process, because callbacks there use it
        /// without a null check.
        /// </summary>
        public INetworkOptimizerCallBack LocalCallback
        {
            get;
            set;
        }

        #endregion

        #region INetworkOptimizerCallBack Members

        /// <summary>
        /// Client mode relays to LocalCallback; admin mode sends to the client over the call's
        /// callback channel. Exceptions from either path reach the caller.
        /// </summary>
        public void OnProgress(ToolOperations operation, int percent, int overallPercent, string message, bool isIndeterminate)
        {
            if (_proxy != null)
            {
                LocalCallback.OnProgress(operation, percent, overallPercent, message, isIndeterminate);
            }
            else
            {
                _context.GetCallbackChannel<INetworkOptimizerCallBack>().OnProgress(operation, percent, overallPercent, message, isIndeterminate);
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
                _context.GetCallbackChannel<INetworkOptimizerCallBack>().OnToolStart(tool, operation);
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
                _context.GetCallbackChannel<INetworkOptimizerCallBack>().OnToolEnd(tool, operation);
            }
        }

        public void OnOptimizeComplete()
        {
            if (_proxy != null)
            {
                LocalCallback.OnOptimizeComplete();
            }
            else
            {
                _context.GetCallbackChannel<INetworkOptimizerCallBack>().OnOptimizeComplete();
            }
        }

        public void OnAnalyzeComplete(bool result)
        {
            if (_proxy != null)
            {
                LocalCallback.OnAnalyzeComplete(result);
            }
            else
            {
                _context.GetCallbackChannel<INetworkOptimizerCallBack>().OnAnalyzeComplete(result);
            }
        }

        #endregion

        #region INetworkOptimizer Members

        public void StartAnalyze(NetworkConnectionTypes type, StringDictionary options)
        {
            if (_proxy == null)
            {
                // Each call builds its own NetBoosterImpl with this object as the callback target,
                // so results flow back through the callback methods above.
                NetBoosterImpl impl = new NetBoosterImpl(this);
                impl.StartAnalyze(type, options);
            }
            else
            {
                // Swaps in a fresh proxy if the current one can no longer carry calls.
                PrepareProxy(ref _proxy);
                _proxy.StartAnalyze(type, options);
            }
        }

        public void StartOptimize(NetworkConnectionTypes type, StringDictionary options)
        {
            if (_proxy == null)
            {
                NetBoosterImpl impl = new NetBoosterImpl(this);
                impl.StartOptimize(type, options);
            }
            else
            {
                PrepareProxy(ref _proxy);
                _proxy.StartOptimize(type, options);
            }
        }

        public void Cancel()
        {
            if (_proxy == null)
            {
                NetBoosterImpl impl = new NetBoosterImpl(this);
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
        /// Overrides of TalneniaBase members that return fixed strings.
        /// </summary>
        public override string ToolName
        {
            get { return "NetBooster"; }
        }

        public override string ToolDescription
        {
            get { return "Internet Optimization"; }
        }            
    }    
}
