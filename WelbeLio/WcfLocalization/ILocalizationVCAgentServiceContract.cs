using System.ServiceModel;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// The culture and region the VCAgent process runs with.
    /// </summary>
    [ServiceContract]
    public interface ILocalizationVCAgentServiceContract
    {
        [OperationContract]
        string GetCurrentCultureName();

        [OperationContract]
        string GetCurrentRegion();
    }
}
