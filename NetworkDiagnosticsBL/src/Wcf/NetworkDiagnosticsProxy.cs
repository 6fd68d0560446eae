using System;
using System.ServiceModel;
using System.Threading;
using NetworkDiagnosticsAPI.Entities;
using WelbeLio.WcfHelper;

namespace NetworkDiagnosticsBL.Wcf
{
    /// <summary>
    /// Client of the agent's network diagnostics service; a failed call answers false.
    /// </summary>
    public class NetworkDiagnosticsProxy : ClientBase<INetworkDiagnosticsServiceContract>, INetworkDiagnosticsServiceContract
    {
        private const int OPEN_RETRIES = 100;

        public NetworkDiagnosticsProxy()
            : base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue, MaxReceivedMessageSize = int.MaxValue },
            AgentWcfHost<NetworkDiagnosticsService, INetworkDiagnosticsServiceContract>.EndpointAddress())
        {
        }

        /// <summary>
        /// Opens a new proxy into instance, retrying once a second while the agent starts; false
        /// when it never opens.
        /// </summary>
        public static bool WaitForEvent(ref NetworkDiagnosticsProxy instance)
        {
            for (int i = 0; i < OPEN_RETRIES; i++)
            {
                instance = new NetworkDiagnosticsProxy();
                try
                {
                    instance.Open();
                    return true;
                }
                catch (Exception)
                {
                    instance.Abort();
                    instance = null;
                    Thread.Sleep(1000);
                }
            }
            return false;
        }

        /// <summary>
        /// The agent fills in the router list synchronously; the callback, which cannot cross the
        /// process boundary, is then called here with it.
        /// </summary>
        public bool GetRouterInfoAsync(IGetRouterInfoCallBack callBack, out RouterInfo[] routerInfo)
        {
            bool ret = GetRouterInfoSync(out routerInfo);
            if (ret && callBack != null)
            {
                callBack.GetRouterInfoCompleted(routerInfo);
            }
            return ret;
        }

        public bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo)
        {
            networkCategoryInfo = null;
            try
            {
                return Channel.GetNetworkCategoryInfo(out networkCategoryInfo);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool GetRouterInfoSync(out RouterInfo[] routerInfo)
        {
            routerInfo = null;
            try
            {
                return Channel.GetRouterInfoSync(out routerInfo);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool IsIPAddressValid()
        {
            return Call(() => Channel.IsIPAddressValid());
        }

        public bool ReleaseIP()
        {
            return Call(() => Channel.ReleaseIP());
        }

        public bool RenewIP()
        {
            return Call(() => Channel.RenewIP());
        }

        public bool StartDHCPService()
        {
            return Call(() => Channel.StartDHCPService());
        }

        public bool StartDNSService()
        {
            return Call(() => Channel.StartDNSService());
        }

        public bool EnableLAN()
        {
            return Call(() => Channel.EnableLAN());
        }

        public bool DisableLAN()
        {
            return Call(() => Channel.DisableLAN());
        }

        public bool EnableWLAN()
        {
            return Call(() => Channel.EnableWLAN());
        }

        public bool DisableWLAN()
        {
            return Call(() => Channel.DisableWLAN());
        }

        public bool EnableWWAN()
        {
            return Call(() => Channel.EnableWWAN());
        }

        public bool DisableWWAN()
        {
            return Call(() => Channel.DisableWWAN());
        }

        public bool InitializeConnectivityNotifications()
        {
            return Call(() => Channel.InitializeConnectivityNotifications());
        }

        public bool FinalizeConnectivityNotifications()
        {
            return Call(() => Channel.FinalizeConnectivityNotifications());
        }

        private static bool Call(Func<bool> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
