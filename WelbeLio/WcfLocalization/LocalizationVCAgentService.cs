using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.Localization;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// The agent's side: answers the culture and region the agent process runs with.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall, IncludeExceptionDetailInFaults = true)]
    public class LocalizationVCAgentService : ILocalizationVCAgentServiceContract
    {
        public string GetCurrentCultureName()
        {
            return AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>().GetCurrentCultureName();
        }

        public string GetCurrentRegion()
        {
            return AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>().GetCurrentRegion();
        }
    }
}
