using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using WelbeLio.App;
using WelbeLio.Localization;

namespace WelbeLio
{
    /// <summary>
    /// The switch in Features.xml of the language folder that hands updating to the separate
    /// update application: the first ConfigOptions child of the MiteVelUpdate feature, Value="true".
    /// ChangeConfigSetting /disablevaioupdate turns it off.
    /// </summary>
    public static class VAIOUpdateCheckMgr
    {
        private const string FEATURES_FILE = "Features.xml";
        private const string FEATURE_NAME = "MiteVelUpdate";

        public static bool LaunchVAIOUpdateAppIsEnbale()
        {
            try
            {
                ILocalizationSupport localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                string featuresFile = Path.Combine(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localizationSupport.GetLangPath()), FEATURES_FILE);

                XElement feature = XDocument.Load(featuresFile).Root.Elements()
                    .FirstOrDefault(e => (string)e.Attribute("Name") == FEATURE_NAME);
                if (feature == null)
                    return false;

                XElement options = feature.Element("ConfigOptions");
                XElement first = options == null ? null : options.Elements().FirstOrDefault();
                return first != null && string.Equals((string)first.Attribute("Value"), "true", StringComparison.OrdinalIgnoreCase);
            }
            catch
            {
                return false;
            }
        }
    }
}
