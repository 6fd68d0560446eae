/*
 * Client side of the memory tool's named-pipe duplex channel. Each IMemoryOptimizer call is
 * forwarded to the host, and host callbacks are delivered to the InstanceContext given at
 * construction.
 */
using System;
using PELVOVANIntegrations.Tools;
using System.ServiceModel;
using WelbeLio.WcfHelper;
using System.ComponentModel.Composition;
using WelbeLio.WcfLocalization;

namespace PremiumToolsBL.MemoryMechanicWcf
{
    public class MemoryMechanicProxy: DuplexClientBase<IMemoryOptimizer>, IMemoryOptimizer
    {
        #region IMemoryOptimizer Members

        public IMemoryOptimizerCallback LocalCallback
        {
            get;
            set;
        }

        #endregion

        /// <summary>
        /// Both timeouts are TimeSpan.MaxValue, so a long compaction never times out the channel.
        /// The address comes from the same generic host type that MemoryMechanicHost derives from.
        /// </summary>
        public MemoryMechanicProxy(InstanceContext callbackInstance)
            : base(callbackInstance, new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            }, AbstractWcfHost<MemoryMechanic, IMemoryOptimizer>.EndpointAddress())
        {            
        }

        #region IMemoryOptimizer Members

        /// <summary>
        /// Channel exceptions are not caught here and reach MemoryMechanic's caller.
        /// </summary>
        public void StartAnalyze(System.Collections.Specialized.StringDictionary options)
        {
            Channel.StartAnalyze(options);
        }

        public void StartCompaction(System.Collections.Specialized.StringDictionary options)
        {
            Channel.StartCompaction(options);
        }

        public void Cancel()
        {
            Channel.Cancel();
        }

        #endregion
    }
}
