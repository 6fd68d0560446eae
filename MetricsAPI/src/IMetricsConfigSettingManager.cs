
namespace MetricsAPI
{
    /// <summary>
    /// Represents a contract for managing the ConfigSettings.
    /// </summary>
    public interface IMetricsConfigSettingManager
    {
        /// <summary>
        /// Retrieves ConfigSetting by reading in the Configuration file.
        /// </summary>
        /// <returns>The ConfigSetting</returns>
        MetricsConfigSettings GetConfigSetting();
                
        /// <summary>
        /// Saves the ConfigSetting to the Configuration file.
        /// </summary>
        /// <param name="configSettings">The ConfigSetting that you wish to save.</param>
        void SaveConfigSetting(MetricsConfigSettings configSettings);

        /// <summary>
        /// Restore Metrics ConfigSetting to the Configuration file.
        /// </summary>
        /// <returns>The stored ConfigSetting is returned</returns>
        MetricsConfigSettings RestoreConfigSetting();

        /// <summary>
        /// Cancel and restore config settings on cancel.
        /// </summary>
        /// <returns>The stored ConfigSetting is returned</returns>
        MetricsConfigSettings Cancel();
    }
}
