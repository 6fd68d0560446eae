namespace WelbeLio.APIs
{
    /// <summary>
    /// Reads and saves the message notification settings.
    /// </summary>
    public interface IMessageConfigSettingManager
    {
        MessageConfigSettings GetConfigSetting();

        void SaveConfigSetting(MessageConfigSettings configSettings);

        MessageConfigSettings RestoreConfigSetting();

        MessageConfigSettings Cancel();
    }
}
