using System.Globalization;
using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.Localization;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// The admin host's side: takes the user's UI culture so its texts match the caller's.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, IncludeExceptionDetailInFaults = true)]
    public class LocalizationVCAdminService : ILocalizationVCAdminServiceContract
    {
        public void SetUICultureInfo(string cultureName)
        {
            AppCore.ApplicationService.GetInstanceOf<ILocalizationService>().SetUICulture(new CultureInfo(cultureName));
        }
    }
}
