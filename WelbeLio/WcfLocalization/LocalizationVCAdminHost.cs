using WelbeLio.WcfHelper;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// Opened by the admin host so that user processes can hand it their UI culture.
    /// </summary>
    public class LocalizationVCAdminHost : AbstractWcfHost<LocalizationVCAdminService, ILocalizationVCAdminServiceContract>
    {
    }
}
