/*
 * Answers whether the feature named by a configuration key is available.
 */
namespace WelbeLio.APIs
{
    public interface IConfigurationMgr
    {
        bool IsFeatureAvailable(string configName);
    }
}
