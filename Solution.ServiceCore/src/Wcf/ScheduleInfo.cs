/*
 * Relays schedule data between the service process and its clients over a duplex named-pipe WCF
 * channel. ScheduleInfoWcf takes one of two roles at construction, chosen by AppCore.HostProcess.
 * In the service process it records each session's OperationContext and pushes ScheduleDataPacket
 * updates or clear commands to every live session. Elsewhere it creates a ScheduleInfoProxy with
 * itself as the callback instance and forwards Start and StopSynchronization to the host. Incoming
 * calls and callbacks surface through static events, so subscribers see them whichever instance
 * received them.
 */
using System;
using System.Collections.Generic;
using WelbeLio.WcfHelper;
using System.ServiceModel;
using Solution.Types.Logger;
using System.ComponentModel.Composition;
using Solution.ServiceCore.ServiceInterface;
using WelbeLio.App;

namespace Solution.ServiceCore.Wcf
{
    public class ScheduleDataPacket : EventArgs
    {
        /// <summary>
        /// Set by the constructor to an empty list, so AddRange and readers meet null only if a
        /// caller assigns it.
        /// </summary>
        public List<ScheduleData> Schedule { get; set; } 

        public ScheduleDataPacket()
        {
            Schedule = new List<ScheduleData>();
        }

        public void AddRange(IEnumerable<ScheduleData> data)
        {
            Schedule.AddRange(data);
        }
    }

    public class ScheduleData
    {
        public ScheduleData()
        {
        }

        public string Id { get; set; }

        public DateTime? NextRunOn { get; set; }

        public DateTime? AskForFeedbackOn { get; set; }
    }

    public class ScheduleInfoProxy : DuplexClientBase<IScheduleInfoContract>, IScheduleInfoContract
    {
        /// <summary>
        /// Static, so StartSynchronization and StopSynchronization are serialized across all proxy
        /// instances, not per proxy.
        /// </summary>
        private static readonly object Sync = new object();

        /// <summary>
        /// MaxValue timeouts keep the long-lived duplex connection from timing out on send or
        /// receive. The address is the one AbstractWcfHost gives ScheduleInfoWcf.
        /// </summary>
        public ScheduleInfoProxy(InstanceContext callbackInstance)
            : base(callbackInstance, new NetNamedPipeBinding()
            {
                ReceiveTimeout = TimeSpan.MaxValue,
                SendTimeout = TimeSpan.MaxValue
            },
            AbstractWcfHost<ScheduleInfoWcf, IScheduleInfoContract>.EndpointAddress())
        {
        }

        public void StartSynchronization()
        {
            lock (Sync)
            {
                try
                {
                    // Any failure, including a faulted channel, is swallowed, so the caller gets
                    // no sign that the call did not reach the host.
                    Channel.StartSynchronization();
                }
                catch
                {
                }
            }
        }

        public void StopSynchronization()
        {
            lock (Sync)
            {
                try
                {
                    Channel.StopSynchronization();
                }
                catch
                {
                }
            }
        }
    }

    [Export(typeof(IScheduleInfoContract))]
    [Export(typeof(IScheduleInfoCallback))]
    [Export(typeof(ScheduleInfoWcf))]
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession,
        ConcurrencyMode = ConcurrencyMode.Multiple)]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, IncludeExceptionDetailInFaults = true)]
    public class ScheduleInfoWcf : IScheduleInfoContract, IScheduleInfoCallback
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// Contexts of all connected sessions. Every instance pushes to each of them.
        /// </summary>
        private static readonly List<OperationContext> _contexts = new List<OperationContext>();

        private readonly ScheduleInfoProxy _proxy = null;

        /// <summary>
        /// True in the service process; it decides whether calls are handled locally or forwarded
        /// through _proxy, which is set only when this is false.
        /// </summary>
        private readonly bool _hostProcess = false;

        /// <summary>
        /// These events are static, so a handler receives calls from every instance and stays
        /// attached beyond any one instance.
        /// </summary>
        public static event EventHandler OnStartSynchronization;

        public static event EventHandler<ScheduleDataPacket> OnUpdateScheduleInfo;

        public static event EventHandler OnClearScheduleData;

        public ScheduleInfoWcf()
        {
            if (AppCore.HostProcess == VCHostProcess.ServiceProcess)
            {
                _hostProcess = true;
                // Current is null when the instance is created outside a WCF call, for example
                // through the MEF export, and then no session is recorded.
                if (OperationContext.Current != null)
                {
                    lock (_contexts)
                    {
                        _contexts.Add(OperationContext.Current);
                    }
                }
            }
            else
            {
                // The proxy is created here, and its state is checked before each forwarded call.
                _proxy = new ScheduleInfoProxy(new InstanceContext(this));
            }
        }

        public void StartSynchronization()
        {
            if (_hostProcess)
            {
                // In the host the call ends here: OnStartSynchronization subscribers do the work,
                // and with none attached nothing happens.
                if (OnStartSynchronization != null)
                    OnStartSynchronization(this, EventArgs.Empty);
            }
            else
            {
                if(!ProxyIsBroken())
                {
                    _proxy.StartSynchronization();
                }
                else
                {
                    _logger.Error("Host endpoint for ScheduleInfo WCF was not found!");
                }
            }
        }

        public void StopSynchronization()
        {
            // The host side has no stop handling, so only client instances act on this call.
            if (!_hostProcess)
            {
                if (!ProxyIsBroken())
                {
                    _proxy.StopSynchronization();
                }
                else
                {
                    _logger.Error("Host endpoint for ScheduleInfo WCF was not found!");
                }
            }
        }

        /// <summary>
        /// Does nothing until a context has been captured. Sends to every open session; send
        /// failures are logged and not rethrown.
        /// </summary>
        public void SendScheduleData(ScheduleDataPacket data)
        {
            foreach (var context in ContextsSnapshot())
            {
                try
                {
                    // Each session has its own callback channel, and one failing client does not
                    // stop delivery to the rest.
                    var callback = context.GetCallbackChannel<IScheduleInfoCallback>();
                    callback.UpdateScheduleData(data);
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Unable to send schedule data to Demo Control Panel", ex);
                }
            }
        }

        private static List<OperationContext> ContextsSnapshot()
        {
            lock (_contexts)
            {
                // Closed, closing or faulted sessions are pruned only when a send or clear runs.
                // The copy lets callbacks run outside the lock.
                _contexts.RemoveAll(c => c.Channel.State == CommunicationState.Closed
                    || c.Channel.State == CommunicationState.Closing
                    || c.Channel.State == CommunicationState.Faulted);
                return new List<OperationContext>(_contexts);
            }
        }

        public void UpdateScheduleData(ScheduleDataPacket data)
        {
            // Runs on the client when the host pushes data; the packet reaches subscribers
            // unchanged.
            if (OnUpdateScheduleInfo != null)
            {
                OnUpdateScheduleInfo(this, data);
            }
        }

        private bool ProxyIsBroken()
        {
            // Called only on the client path, where _proxy is set; a proxy in the Created or
            // Opened state counts as usable.
            return (_proxy.State == CommunicationState.Closed || _proxy.State == CommunicationState.Closing
                || _proxy.State == CommunicationState.Faulted);
        }

        public void SendClearScheduleData()
        {
            foreach (var context in ContextsSnapshot())
            {
                try
                {
                    var callback = context.GetCallbackChannel<IScheduleInfoCallback>();
                    callback.ClearScheduleData();
                }
                catch (Exception ex)
                {
                    _logger.ErrorException("Unable to send clear schedule data command to Demo Control Panel", ex);
                }
            }
        }

        public void ClearScheduleData()
        {
            // Client-side callback for the host's clear command, raised with EventArgs.Empty.
            if (OnClearScheduleData != null)
            {
                OnClearScheduleData(this, EventArgs.Empty);
            }
        }
    }
}
