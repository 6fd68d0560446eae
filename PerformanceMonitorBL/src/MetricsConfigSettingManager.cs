/*
 * Reading the current choice goes through VCCommonFunc; only saving and restoring parse the XML
 * here. A save writes the program-data copy of the file and then switches the collectors. When the
 * file has neither setting element, a save builds it. Restoring reads the copy in the language
 * folder and saves that value through the same path as a user save.
 */
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;
using MetricsAPI;
using MiteVel.Utilities.VCUtilities;

namespace PerformanceMonitorBL
{
    /// <summary>
    /// Keeps the "collect performance metrics" choice in the RunPerfMonitor value of
    /// OneClickCareSetting.config and switches the collectors to match when it is saved.
    /// </summary>
    [Export(typeof(IMetricsConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MetricsConfigSettingManager : IMetricsConfigSettingManager
    {
        private const string SettingFile = @"Config\OneClickCareSetting.config";
        private const string SettingNode = "RunPerfMonitor";
        /// <summary>
        /// Fallback element name. WriteSetting updates whichever of the two elements FindSetting
        /// returns, so an old file keeps its RunIntelMonitor element with the new value.
        /// </summary>
        private const string OldSettingNode = "RunIntelMonitor";

        public MetricsConfigSettings GetConfigSetting()
        {
            return new MetricsConfigSettings { EnablePerfMetricsCollection = VCCommonFunc.Instance.GetPerformanceMnitorSettings() };
        }

        public void SaveConfigSetting(MetricsConfigSettings configSettings)
        {
            WriteSetting(configSettings.EnablePerfMetricsCollection);
            new PerformanceMonitor().ToggleCollector(configSettings.EnablePerfMetricsCollection);
        }

        public MetricsConfigSettings RestoreConfigSetting()
        {
            // Stays true when the default file, the element or its value attribute is missing;
            // bool.TryParse sets it to false when the attribute text is not "True" or "False"
            // (case-insensitive).
            bool enable = true;
            string defaultFile = VCCommonFunc.Instance.LanguagePath + "\\" + SettingFile;
            XmlNode node = FindSetting(defaultFile, new XmlDocument());
            if (node != null && node.Attributes["value"] != null)
            {
                bool.TryParse(node.Attributes["value"].Value, out enable);
            }
            MetricsConfigSettings settings = new MetricsConfigSettings { EnablePerfMetricsCollection = enable };
            // Writes the restored value to the program-data copy and switches the collectors to
            // match.
            SaveConfigSetting(settings);
            return settings;
        }

        public MetricsConfigSettings Cancel()
        {
            return GetConfigSetting();
        }

        private static void WriteSetting(bool enable)
        {
            VCCommonFunc.Instance.CopyDefaultSetting(SettingFile, VCCommonFunc.Instance.LanguagePath);
            // Plain string concatenation, so VCProgramDataPath must end with a separator for the
            // file to land inside that folder.
            string configFile = VCPathManager.VCProgramDataPath + SettingFile;
            XmlDocument doc = new XmlDocument();
            XmlNode node = FindSetting(configFile, doc);
            // Either the file is absent, so the document was never loaded and is empty, or neither
            // element exists; build the element under the root, creating a Configuration root
            // first when the document has none.
            if (node == null)
            {
                if (doc.DocumentElement == null)
                {
                    doc.AppendChild(doc.CreateElement("Configuration"));
                }
                node = doc.DocumentElement.AppendChild(doc.CreateElement(SettingNode));
                node.Attributes.Append(doc.CreateAttribute("value"));
            }
            // An element found in an existing file may lack the attribute.
            if (node.Attributes["value"] == null)
            {
                node.Attributes.Append(doc.CreateAttribute("value"));
            }
            // bool.ToString writes "True" or "False", which bool.TryParse in RestoreConfigSetting
            // reads back.
            node.Attributes["value"].Value = enable.ToString();
            // Creates the folder on a first save; this does nothing when it already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(configFile)));
            doc.Save(configFile);
        }

        private static XmlNode FindSetting(string configFile, XmlDocument doc)
        {
            // With no resolver, external DTDs or entities the file refers to are not fetched
            // during Load.
            doc.XmlResolver = null;
            if (!File.Exists(configFile))
            {
                return null;
            }
            doc.Load(configFile);
            // The first RunPerfMonitor element anywhere in the document wins; RunIntelMonitor is
            // tried only when there is none.
            return doc.SelectSingleNode("//" + SettingNode) ?? doc.SelectSingleNode("//" + OldSettingNode);
        }
    }
}
