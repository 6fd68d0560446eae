namespace OneClickCareAPI
{
    /// <summary>
    /// IDisk Config setting manager.
    /// </summary>
    public interface IDiskConfigSettingManager
    {
        /// <summary>
        /// Get disk setting
        /// </summary>
        /// <returns>Disk setting</returns>
        DiskConfigSettings GetConfigSetting();

        /// <summary>
        /// Save Disk settings.
        /// </summary>
        /// <param name="configSettings">Disk setting</param>
        void SaveConfigSetting(DiskConfigSettings configSettings);

        /// <summary>
        /// Restore settings.
        /// </summary>
        /// <returns>Restore settings.</returns>
        DiskConfigSettings RestoreConfigSetting();

        /// <summary>
        /// Cancel settings.
        /// </summary>
        /// <returns>Original settings.</returns>
        DiskConfigSettings Cancel();
    }
}
