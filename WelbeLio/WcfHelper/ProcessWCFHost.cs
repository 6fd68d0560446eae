using System.Diagnostics;
using WelbeLio.App;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Hosts TService on a named pipe of the current session for the host process it runs in,
    /// so a second instance of that process in the session can reach the first.
    /// </summary>
    public abstract class ProcessWCFHost<TService, TContract> : WcfHostBase
    {
        protected ProcessWCFHost()
            : base(typeof(TService), typeof(TContract), WcfBindings.NamedPipe(), EndpointAddress(AppCore.HostProcess))
        {
        }

        public static System.ServiceModel.EndpointAddress EndpointAddress(VCHostProcess hostProcess)
        {
            return new System.ServiceModel.EndpointAddress(string.Format(@"net.pipe://localhost/WCFTest/Session{0}/Process{1}/CrossComm/{2}",
                Process.GetCurrentProcess().SessionId, (int)hostProcess, typeof(TContract)));
        }
    }
}
