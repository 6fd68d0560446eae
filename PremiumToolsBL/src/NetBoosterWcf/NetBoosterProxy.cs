/*
 * Client half of the network tool's named-pipe duplex channel. Each INetworkOptimizer call is
 * forwarded to the admin host, and host callbacks reach the InstanceContext passed in.
 */
using System;
using PELVOVANIntegrations.Tools;
using System.ServiceModel;
using WelbeLio.WcfHelper;
using System.Collections.Specialized;

namespace PremiumToolsBL.NetBoosterWcf
{
    public class NetBoosterProxy: DuplexClientBase<INetworkOptimizer>, INetworkOptimizer
    {        
        /// <summary>
        /// Unbounded send and receive timeouts keep long optimizations from timing out. The address
        /// comes from the generic host type that NetBoosterHost derives from.
        /// </summary>
        public NetBoosterProxy(InstanceContext callbackInstance)
            : base(callbackInstance, new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            }, AbstractWcfHost<NetBooster, INetworkOptimizer>.EndpointAddress())
        {
        }

        #region INetworkOptimizer Members

        /// <summary>
        /// Only stored; the forwarding methods here do not read it.
        /// </summary>
        public INetworkOptimizerCallBack LocalCallback
        {
            get;
            set;
        }

        /// <summary>
        /// Channel exceptions are not caught and reach NetBooster's caller.
        /// </summary>
        public void StartAnalyze(NetworkConnectionTypes type, StringDictionary options)
        {
            Channel.StartAnalyze(type, options);
        }

        public void StartOptimize(NetworkConnectionTypes type, StringDictionary options)
        {
            Channel.StartOptimize(type, options);
        }

        public void Cancel()
        {
            Channel.Cancel();
        }

        #endregion
    }
}
