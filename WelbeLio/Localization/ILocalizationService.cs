using System.Globalization;
using System.Resources;

namespace WelbeLio.Localization
{
    /// <summary>
    /// Localized resources of the host and the plug-ins, by plug-in name and key. A null or empty
    /// plug-in name means the host's resources.
    /// </summary>
    public interface ILocalizationService
    {
        /// <summary>
        /// Name of the current UI culture, for example "en-US".
        /// </summary>
        string UICulture { get; }

        LocalizationScope LocalizationScope { get; set; }

        void SetUICulture(CultureInfo culture);

        void AssignResourcesForPlugin(string pluginName, ResourceManager resourceManager);

        object GetLocalizedResource(string pluginName, string key);

        T GetLocalizedResource<T>(string pluginName, string key);

        /// <summary>
        /// Every localized form of the resource, one per installed culture that has it.
        /// </summary>
        string[] GetAllLocalizedResource(string pluginName, string key);
    }
}
