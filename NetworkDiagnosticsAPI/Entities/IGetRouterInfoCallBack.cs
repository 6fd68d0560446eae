
namespace NetworkDiagnosticsAPI.Entities
{
    /// <summary>
    /// Receives the router list once the asynchronous UPnP search has filled in the manufacturer
    /// details.
    /// </summary>
    public interface IGetRouterInfoCallBack
    {
        void GetRouterInfoCompleted(RouterInfo[] routerInfo);
    }
}
