/*
 * Named-pipe WCF client that relays NotifyUpdateCompleteEvent to the endpoint address given by the
 * shared host helper. Its send and receive timeouts are TimeSpan.MaxValue.
 */
using System;
using System.ServiceModel;
using WelbeLio.WcfHelper;

namespace MiteVelUpdateBL.VCWcf
{
    class UpdateEventProxy : ClientBase<IUpdateEventContract>, IUpdateEventContract
    {
        public UpdateEventProxy() : 
            base(new NetNamedPipeBinding()
            {
                // The following are sane settings
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue,
            },
            AbstractWcfHost<UpdateEventProxy, IUpdateEventContract>.EndpointAddress())
        { }

        #region IUpdateEventContract Members

        /// <summary>
        /// Errors from the call are swallowed here, so a caller never sees a failed relay.
        /// </summary>
        public void NotifyUpdateCompleteEvent()
        {
            try
            {
                Channel.NotifyUpdateCompleteEvent();
            }
            catch { }
        }
        #endregion
    }
}
