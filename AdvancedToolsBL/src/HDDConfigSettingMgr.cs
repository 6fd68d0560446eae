/*
 * Reads and writes two boolean settings, advanced diagnostics and pay-as-you-go, kept as value
 * attributes of XML elements in a config file under the program data path. When that file is
 * missing, it is seeded by copying a per-language default file. In audit mode, values live only in
 * two private fields and the file is neither read nor written. Saving first re-parses the stored
 * settings, then writes and raises OnConfigChanged only when they differ. The class is exported as
 * a single shared MEF part.
 */
using System;
using System.Xml;
using System.IO;
using System.ComponentModel.Composition;
using WelbeLio.Localization;
using MiteVel.Utilities;
using AdvancedToolsAPI;
using static WelbeLio.App.AppCore;
using WelbeLio.AuditMode;
using EventHandler = AdvancedToolsAPI.EventHandler;

namespace AdvancedToolsBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IHDDConfigSettingManager))]
    public class HDDConfigSettingMgr : IHDDConfigSettingManager
    {
        /// <summary>
        /// Full path of the user config file; the relative name always contains a backslash, which
        /// CopyDefaultFiles relies on to find the folder.
        /// </summary>
        private string _configFile = MiteVel.Utilities.VCUtilities.VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;

        private const string CONFIGURATION_FILE_NAME = "Config\\HDDSetting.config";
        private const string ENABLE_ADVANCE = "EnableAdvance";
        private const string USE_PAY_AS_YOU_GO = "UsePayAsYouGo";

        /// <summary>
        /// Filled by MEF composition; when it is still null, both parsing methods look it up
        /// through ApplicationService before use.
        /// </summary>
        [Import]
        private ILocalizationSupport _localSupport;
        private IAuditMode audit = ApplicationService.GetInstanceOf<IAuditMode>();
        /// <summary>
        /// Audit-mode storage for the two settings; these values exist only in this instance and
        /// are never written to disk.
        /// </summary>
        private bool advanceAuditValue = false;
        private bool usePayAsYouGo = false;

        public event EventHandler OnConfigChanged;

        private HDDConfigSettings configSettings;

        public HDDConfigSettings ConfigSettings
        {
            get { return configSettings; }
            set { configSettings = value; }
        }

        public HDDConfigSettingMgr()
        {
            ConfigSettings = new HDDConfigSettings();
        }

        public HDDConfigSettings GetConfigSetting()
        {
           return ParseConfigurationFile();
        }

        public void SaveConfigSetting(HDDConfigSettings configSettings)
        {
            // Comparing against freshly parsed settings means an unchanged object causes no write
            // and no event.
            if(GetConfigSetting().Equals(configSettings) == false)
            {
                ConfigSettings = configSettings;
            
                // In audit mode, the fields stand in for the file, and ParseConfigurationFile
                // reads them back.
                if (audit.IsInAuditMode())
                {
                    advanceAuditValue = configSettings.ShowAdvancedDiagnostics;
                    usePayAsYouGo = configSettings.ConnectPayAsYouGo;
                }
                else
                {
                    // This writes only if the file exists; GetConfigSetting above has already
                    // tried to seed it from the language default.
                    SaveSettingToFile(ConfigSettings);
                }
                // Listeners are notified in both the audit and file branches.
                if (OnConfigChanged != null)
                    OnConfigChanged.Invoke();
            }
        }

        /// <summary>
        /// Reads the language default file without writing it over the user file; callers must pass
        /// the result to SaveConfigSetting to persist it. Audit mode is not consulted here.
        /// </summary>
        public HDDConfigSettings RestoreConfigSetting()
        {
            HDDConfigSettings configSetting = new HDDConfigSettings();
            configSetting = GetDefaultConfigurationSettings(true);

            return configSetting;
        }

        #region private methods
        /// <summary>
        /// Elements that are absent leave their setting false. Convert.ToBoolean accepts only
        /// "True" or "False", ignoring case, and throws FormatException for any other text.
        /// </summary>
        public HDDConfigSettings ParseConfigurationFile()
        {
            HDDConfigSettings configSetting = new HDDConfigSettings();
            string defaultConfigFilePath = string.Empty; // this config needs path in each language

            if (null == _localSupport)
            {
                _localSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }
            defaultConfigFilePath = _localSupport.GetLangPath() + "\\Config\\HDDSetting.config";

            if (audit.IsInAuditMode())
            {
                configSetting.ShowAdvancedDiagnostics = advanceAuditValue;
                configSetting.ConnectPayAsYouGo = usePayAsYouGo;
            }
            else
            {
                // Copying before the existence check lets a first run load the language defaults
                // as user settings.
                CopyDefaultFiles(defaultConfigFilePath, true);

                XmlDocument configurationFile = new XmlDocument();
                // A null resolver stops Load from fetching external DTDs or entities.
                configurationFile.XmlResolver = null;

                if (File.Exists(_configFile))
                {
                    configurationFile.Load(_configFile);

                    XmlNodeList customScriptFilesNodeList = configurationFile.GetElementsByTagName(ENABLE_ADVANCE);
                    if (customScriptFilesNodeList != null && customScriptFilesNodeList.Count > 0)
                    {
                        // Only the first matching element is read, and it must carry a value
                        // attribute.
                        configSetting.ShowAdvancedDiagnostics = Convert.ToBoolean(customScriptFilesNodeList[0].Attributes["value"].Value);
                    }

                    XmlNodeList templateScriptFilesNodeList = configurationFile.GetElementsByTagName(USE_PAY_AS_YOU_GO);
                    if (templateScriptFilesNodeList != null && templateScriptFilesNodeList.Count > 0)
                    {
                        configSetting.ConnectPayAsYouGo = Convert.ToBoolean(templateScriptFilesNodeList[0].Attributes["value"].Value);
                    }
                }
            }
             
            return configSetting;
        }

        /// <summary>
        /// Updates the existing value attributes in place, so other content in the file is kept.
        /// bool.ToString writes "True" or "False", which the parser reads back. If the file is
        /// missing, nothing is saved.
        /// </summary>
        private void SaveSettingToFile(HDDConfigSettings setting)
        {
            if (File.Exists(_configFile))
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(_configFile);

                XmlNodeList customScriptFilesNodeList = document.GetElementsByTagName(ENABLE_ADVANCE);
                if (customScriptFilesNodeList != null && customScriptFilesNodeList.Count > 0)
                {
                    customScriptFilesNodeList[0].Attributes["value"].Value = setting.ShowAdvancedDiagnostics.ToString();
                }
                XmlNodeList templateScriptFilesNodeList = document.GetElementsByTagName(USE_PAY_AS_YOU_GO);
                if (templateScriptFilesNodeList != null && templateScriptFilesNodeList.Count > 0)
                {
                    templateScriptFilesNodeList[0].Attributes["value"].Value = setting.ConnectPayAsYouGo.ToString();
                }
                document.Save(_configFile);
            }
        }

        /// <summary>
        /// Returns all-false settings when the language default file does not exist. copyFlag is
        /// only passed on to CopyDefaultFiles.
        /// </summary>
        private HDDConfigSettings GetDefaultConfigurationSettings(bool copyFlag)
        {
            string defaultConfigFilePath = string.Empty; // this config needs path in each language 
            HDDConfigSettings configSetting = new HDDConfigSettings();

            if (null == _localSupport)
            {
                _localSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
            }
            defaultConfigFilePath = _localSupport.GetLangPath() + "\\Config\\HDDSetting.config";

            if(File.Exists(defaultConfigFilePath))
            {
                CopyDefaultFiles(defaultConfigFilePath,copyFlag);

                XmlDocument configurationFile = new XmlDocument();
                configurationFile.XmlResolver = null;

                configurationFile.Load(defaultConfigFilePath);

                XmlNodeList customScriptFilesNodeList = configurationFile.GetElementsByTagName(ENABLE_ADVANCE);
                if (customScriptFilesNodeList != null && customScriptFilesNodeList.Count > 0)
                {
                    configSetting.ShowAdvancedDiagnostics = Convert.ToBoolean(customScriptFilesNodeList[0].Attributes["value"].Value);
                }

                XmlNodeList templateScriptFilesNodeList = configurationFile.GetElementsByTagName(USE_PAY_AS_YOU_GO);
                if (templateScriptFilesNodeList != null && templateScriptFilesNodeList.Count > 0)
                {
                    configSetting.ConnectPayAsYouGo = Convert.ToBoolean(templateScriptFilesNodeList[0].Attributes["value"].Value);
                }
            }
            return configSetting;
        }

        /// <summary>
        /// Copies only when the user file is absent, copyFlag is true and the default exists, so an
        /// existing user file is never overwritten.
        /// </summary>
        private void CopyDefaultFiles(string defaultConfigFilePath,bool copyFlag)
        {
            if(File.Exists(_configFile) == false && copyFlag == true && File.Exists(defaultConfigFilePath))
            {
                // Takes the text before the last backslash, for example
                // "...\Config\HDDSetting.config" becomes "...\Config".
                string configDir = _configFile.Substring(0, _configFile.LastIndexOf("\\"));

                if (!Directory.Exists(configDir))
                {
                    Directory.CreateDirectory(configDir);
                }

                File.Copy(defaultConfigFilePath, _configFile);
            }
        }
        #endregion

        #region IHDDConfigSettingManager Members


        /// <summary>
        /// Returns the stored settings, or the audit-mode values, rather than the ConfigSettings
        /// property, which is left as it was.
        /// </summary>
        public HDDConfigSettings Cancel()
        {
            return GetConfigSetting();
        }

        #endregion
 }
}
