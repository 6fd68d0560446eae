using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WelbeLio.App;
using WelbeLio.Localization;

namespace WelbeLio.Configuration
{
    /// <summary>
    /// Reads plug-in options from Features.xml in the language folder:
    /// &lt;Plugin Name="..."&gt;&lt;ConfigOptions&gt;&lt;OptionName Value="..."/&gt;&lt;/ConfigOptions&gt;&lt;/Plugin&gt;.
    /// The file is read on each call, so changes take effect at once.
    /// </summary>
    [Export(typeof(IConfigManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ConfigManager : IConfigManager
    {
        private const string FEATURES_FILE_NAME = "Features.xml";

        public string GetConfig(string pluginName, string configName, string defaultValue)
        {
            var featuresFile = Path.Combine(new LocalizationSupport().GetLangPath(), FEATURES_FILE_NAME);
            if (!File.Exists(featuresFile))
                return defaultValue;

            var option = XDocument.Load(featuresFile).Descendants("Plugin")
                .Where(p => (string)p.Attribute("Name") == pluginName)
                .Elements("ConfigOptions")
                .Elements(configName)
                .FirstOrDefault();

            var value = option == null ? null : (string)option.Attribute("Value");
            return value ?? defaultValue;
        }
    }
}
