using WelbeLio.WcfHelper;

namespace NetworkDiagnosticsBL.Wcf
{
    /// <summary>
    /// Hosts the network diagnostics service in the agent for the clients of every session.
    /// </summary>
    public class NetworkDiagnosticsHost : AgentWcfHost<NetworkDiagnosticsService, INetworkDiagnosticsServiceContract>
    {
    }
}
