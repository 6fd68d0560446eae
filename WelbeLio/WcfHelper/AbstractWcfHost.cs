using System.Diagnostics;
using System.ServiceModel;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Hosts TService on a named pipe of the current session, addressed by the contract alone.
    /// </summary>
    public abstract class AbstractWcfHost<TService, TContract> : WcfHostBase
    {
        protected AbstractWcfHost()
            : base(typeof(TService), typeof(TContract), WcfBindings.NamedPipe(), EndpointAddress())
        {
        }

        public static System.ServiceModel.EndpointAddress EndpointAddress()
        {
            return new System.ServiceModel.EndpointAddress(string.Format(@"net.pipe://localhost/WCFTest/Session{0}/CrossComm/{1}",
                Process.GetCurrentProcess().SessionId, typeof(TContract)));
        }
    }
}
