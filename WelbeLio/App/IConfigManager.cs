namespace WelbeLio.App
{
    /// <summary>
    /// Configuration options of the plug-ins, as listed in Features.xml.
    /// </summary>
    public interface IConfigManager
    {
        /// <summary>
        /// Gets the value of a plug-in's configuration option.
        /// </summary>
        /// <param name="pluginName">Plug-in name</param>
        /// <param name="configName">Option name</param>
        /// <param name="defaultValue">Value returned when the option is not listed</param>
        /// <returns>Option value</returns>
        string GetConfig(string pluginName, string configName, string defaultValue);
    }
}
