/*
 * Reads and writes the schedule and monitor settings as XML elements that each hold a value
 * attribute. Reading falls back in steps: the saved file, then the language folder's default file,
 * then a new OCCConfigSettings. Parsing is lenient: an element that is missing or does not parse
 * leaves that setting at its constructor default. Only SaveConfigSetting writes, and it rebuilds
 * the whole file each time.
 */
using System;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;
using WelbeLio.App;
using WelbeLio.Localization;

namespace OneClickCareBL
{
    /// <summary>
    /// The status-check schedule and the performance monitor switch, kept in
    /// Config\OneClickCareSetting.config of the program data folder as elements with a value
    /// attribute (RunStatusCheck, OptionInterval, OptionOneRunDay, OptionOneRunTime,
    /// RunPerfMonitor), the form the tray and VCCommonFunc read. Restore gives the language
    /// folder's default file; Cancel the last saved settings. Neither writes the file.
    /// </summary>
    [Export(typeof(IOCCConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class OCCConfigSettingManager : IOCCConfigSettingManager
    {
        private const string CONFIGURATION_FOLDER = "Config";
        private const string CONFIGURATION_FILE_NAME = "OneClickCareSetting.config";
        private const string VALUE = "value";

        private static string FilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, CONFIGURATION_FOLDER, CONFIGURATION_FILE_NAME); }
        }

        /// <summary>
        /// Null when the application service or its ILocalizationSupport is not available;
        /// RestoreConfigSetting then returns new settings.
        /// </summary>
        private static string DefaultFilePath
        {
            get
            {
                ILocalizationSupport localization = AppCore.ApplicationService == null ? null : AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                return localization == null ? null : Path.Combine(localization.GetLangPath(), CONFIGURATION_FOLDER, CONFIGURATION_FILE_NAME);
            }
        }

        public OCCConfigSettings GetConfigSetting()
        {
            return File.Exists(FilePath) ? Read(FilePath) : RestoreConfigSetting();
        }

        public void SaveConfigSetting(OCCConfigSettings configSettings)
        {
            // Writes seven elements, including LastRunOCC and NextRunOCC, which become empty
            // strings when null. Booleans are written as lowercase true or false, which
            // bool.TryParse reads back. OptionInterval is written by enum name for Enum.TryParse,
            // and the two numbers use the invariant culture so Read parses them under any locale.
            XElement settings = new XElement("OneClickCareSetting",
                Setting("RunStatusCheck", configSettings.EnableRunStatusCheck ? "true" : "false"),
                Setting("OptionInterval", configSettings.OptionInterval.ToString()),
                Setting("OptionOneRunDay", configSettings.OptionOneRunDay.ToString(CultureInfo.InvariantCulture)),
                Setting("OptionOneRunTime", configSettings.OptionOneRunTime.ToString(CultureInfo.InvariantCulture)),
                Setting("RunPerfMonitor", configSettings.EnablePerfMonitor ? "true" : "false"),
                Setting("LastRunOCC", configSettings.LastRunOCC ?? string.Empty),
                Setting("NextRunOCC", configSettings.NextRunOCC ?? string.Empty));
            // XDocument.Save does not create folders, so the Config folder is created first.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            // The settings sit under a Configuration root; Read finds them with Descendants, so
            // their depth does not matter.
            new XDocument(new XElement("Configuration", settings)).Save(FilePath);
        }

        public OCCConfigSettings RestoreConfigSetting()
        {
            string defaults = DefaultFilePath;
            return defaults != null && File.Exists(defaults) ? Read(defaults) : new OCCConfigSettings();
        }

        public OCCConfigSettings Cancel()
        {
            return GetConfigSetting();
        }

        private static XElement Setting(string name, string value)
        {
            return new XElement(name, new XAttribute(VALUE, value));
        }

        /// <summary>
        /// Each setting starts at the OCCConfigSettings default and is replaced only when its text
        /// parses. For example, a RunStatusCheck of "TRUE" parses as true, while "yes" fails and
        /// keeps the default. An OptionOneRunDay of "3.5" fails int parsing and is ignored.
        /// XDocument.Load throws on text that is not well-formed XML, and the exception reaches the
        /// caller.
        /// </summary>
        private static OCCConfigSettings Read(string path)
        {
            XDocument document = XDocument.Load(path);
            Func<string, string> value = name =>
            {
                XElement element = document.Descendants(name).FirstOrDefault();
                // The string cast of a missing attribute gives null, which each TryParse below
                // reports as a failure.
                return element == null ? null : (string)element.Attribute(VALUE);
            };

            OCCConfigSettings settings = new OCCConfigSettings();
            bool flag;
            int number;
            ScheduleInterval interval;
            if (bool.TryParse(value("RunStatusCheck"), out flag))
                settings.EnableRunStatusCheck = flag;
            if (bool.TryParse(value("RunPerfMonitor"), out flag))
                settings.EnablePerfMonitor = flag;
            if (Enum.TryParse(value("OptionInterval"), out interval))
                settings.OptionInterval = interval;
            if (int.TryParse(value("OptionOneRunDay"), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                settings.OptionOneRunDay = number;
            if (int.TryParse(value("OptionOneRunTime"), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
                settings.OptionOneRunTime = number;
            // An empty LastRunOCC or NextRunOCC, as written for a null, reads back as an empty
            // string, not null.
            if (value("LastRunOCC") != null)
                settings.LastRunOCC = value("LastRunOCC");
            if (value("NextRunOCC") != null)
                settings.NextRunOCC = value("NextRunOCC");
            return settings;
        }
    }
}
