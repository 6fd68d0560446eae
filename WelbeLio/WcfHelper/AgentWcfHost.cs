namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Hosts TService in the agent on a named pipe that clients of every session reach.
    /// </summary>
    public abstract class AgentWcfHost<TService, TContract> : WcfHostBase
    {
        protected AgentWcfHost()
            : base(typeof(TService), typeof(TContract), WcfBindings.NamedPipe(), EndpointAddress())
        {
        }

        public static System.ServiceModel.EndpointAddress EndpointAddress()
        {
            return new System.ServiceModel.EndpointAddress(string.Format(@"net.pipe://localhost/WCFTest/VCAgent/CrossComm/{0}",
                typeof(TContract)));
        }
    }
}
