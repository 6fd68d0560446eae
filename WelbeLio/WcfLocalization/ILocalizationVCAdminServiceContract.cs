using System.ServiceModel;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// Tells the admin host which UI culture the user's process runs in, so its texts match.
    /// </summary>
    [ServiceContract]
    public interface ILocalizationVCAdminServiceContract
    {
        [OperationContract]
        void SetUICultureInfo(string cultureName);
    }
}
