/*
 * Receives update-completion notices over WCF and routes them. In the service process it calls the
 * shared MiteVelUpdateBL directly; in any other process it relays the notice through an
 * UpdateEventProxy client. Each session gets its own instance, and reentrant concurrency lets this
 * instance be re-entered while it makes an outgoing call.
 */
using System;
using System.ServiceModel;
using System.ComponentModel.Composition;
using System.ComponentModel;

using WelbeLio;
using MiteVelUpdateBL;
using App = WelbeLio.App;
using Logger = WelbeLio.Logger;

namespace MiteVelUpdateBL.VCWcf
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Reentrant, IncludeExceptionDetailInFaults = true)]
    [Export(typeof(IUpdateEventContract))]
    public class UpdateEventData : IUpdateEventContract
    {
        private UpdateEventProxy _proxy;
        private MiteVelUpdateBL _update;

        public OperationContext Context;

        public void NotifyUpdateCompleteEvent()
        {
            // The proxy is built only outside the service process, so in the service _proxy stays
            // null and the local branch always runs.
            if (_proxy == null && App.AppCore.HostProcess != App.VCHostProcess.VCService)
            {
                _proxy = new UpdateEventProxy();
            }
            if (_proxy == null)
            {
                _update = App.AppCore.ApplicationService.GetInstanceOf<MiteVelUpdateBL>();
                _update.NotifyUpdateCompleteEvent();
            }
            else
            {
                try
                {
                    if (ProxyIsBroken())
                    {
                        _proxy.Abort();
                        _proxy = new UpdateEventProxy();
                    }
                    _proxy.NotifyUpdateCompleteEvent();
                }
                catch (Exception ex)
                {
                    Logger.ILogger logger = App.AppCore.ApplicationService.GetInstanceOf<WelbeLio.Logger.ILogger>();
                    logger.Log("VAIO Care Update UpdateEventData: " + ex.Message, Logger.Category.WCF, Logger.Priority.High);
                }
            }
        }	// Function NotifyUpdateCompleteEvent

        /// <summary>
        /// A channel in any of these states cannot carry calls, so the caller aborts it and builds
        /// a new one.
        /// </summary>
        private Boolean ProxyIsBroken()
        {
            return ((_proxy.State == CommunicationState.Closed) ||
                    (_proxy.State == CommunicationState.Closing) ||
                    (_proxy.State == CommunicationState.Faulted));
        }	// Function ProxyIsBroken
    }	// Class UpdateEventData
}	// Namespace
