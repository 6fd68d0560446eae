namespace WelbeLio.APIs
{
    /// <summary>
    /// Reads the message notification settings.
    /// </summary>
    public interface IMessageConfigSettingManager
    {
        MessageConfigSettings GetConfigSetting();
    }
}
