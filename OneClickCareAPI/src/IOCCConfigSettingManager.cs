namespace OneClickCareAPI
{
    /// <summary>
    /// IOCC Config setting manager.
    /// </summary>
    public interface IOCCConfigSettingManager
    {
        /// <summary>
        /// Get OCC setting.
        /// </summary>
        /// <returns>OCC setting</returns>
        OCCConfigSettings GetConfigSetting();

        /// <summary>
        /// Save OCC settings
        /// </summary>
        /// <param name="configSettings">OCC config setting.</param>
        void SaveConfigSetting(OCCConfigSettings configSettings);

        /// <summary>
        /// Restore Settings.
        /// </summary>
        /// <returns>Restore Settings.</returns>
        OCCConfigSettings RestoreConfigSetting();

        /// <summary>
        /// Cancel Settings.
        /// </summary>
        /// <returns>Original Settings.</returns>
        OCCConfigSettings Cancel();
    }
}
