using WelbeLio.WcfHelper;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// Opened by the agent host so that processes of every session can ask its culture and region.
    /// </summary>
    public class LocalizationVCAgentHost : AgentWcfHost<LocalizationVCAgentService, ILocalizationVCAgentServiceContract>
    {
    }
}
