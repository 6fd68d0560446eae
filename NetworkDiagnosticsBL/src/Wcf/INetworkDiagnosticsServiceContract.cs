using System.ServiceModel;
using NetworkDiagnosticsAPI.Entities;

namespace NetworkDiagnosticsBL.Wcf
{
    /// <summary>
    /// The operations other processes hand to the agent, which runs them with its privileges.
    /// </summary>
    [ServiceContract]
    public interface INetworkDiagnosticsServiceContract
    {
        [OperationContract]
        bool GetNetworkCategoryInfo(out NetworkCategoryInfo[] networkCategoryInfo);

        [OperationContract]
        bool GetRouterInfoSync(out RouterInfo[] routerInfo);

        [OperationContract]
        bool IsIPAddressValid();

        [OperationContract]
        bool ReleaseIP();

        [OperationContract]
        bool RenewIP();

        [OperationContract]
        bool StartDHCPService();

        [OperationContract]
        bool StartDNSService();

        [OperationContract]
        bool EnableLAN();

        [OperationContract]
        bool DisableLAN();

        [OperationContract]
        bool EnableWLAN();

        [OperationContract]
        bool DisableWLAN();

        [OperationContract]
        bool EnableWWAN();

        [OperationContract]
        bool DisableWWAN();

        [OperationContract]
        bool InitializeConnectivityNotifications();

        [OperationContract]
        bool FinalizeConnectivityNotifications();
    }
}
