/*
 * Loads and saves two boolean update settings, MiteVelUpdates and EnableSelfUpdate, in an XML file
 * under the program-data path. MEF exports it as one shared IMiteVelUpdateConfigSettingManager.
 * Outside audit mode, reads parse that file and writes update its attributes in place. When the
 * file is missing, defaults are read from a copy under the language folder, and that copy is then
 * put in place. In audit mode the file is not touched, and values live only in _configSettingTemp
 * for the life of this instance. Parse and I/O failures are swallowed, leaving the defaults (both
 * true) or whatever was read before the failure.
 */
using System;
using System.IO;
using System.Xml;
using System.ComponentModel.Composition;
using DorvoRia;
using MiteVel.Utilities;
using VCUtilities = MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.Localization;
using WelbeLio.App;

namespace MiteVelUpdateBL
{
   #region IMiteVelUpdateConfigSettingManager

    /// <summary>
    /// Implementation of IMiteVelUpdateConfigSettingManager
    /// </summary>
    [Export(typeof(IMiteVelUpdateConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UpdateConfigSettingMgr : IMiteVelUpdateConfigSettingManager
    {
        #region Const String

        /// <summary>
        /// Configuration file name
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = @"Config\UpdateSetting.config";

        /// <summary>
        /// The parent element whose first two child elements are rewritten, in order, by
        /// SaveSettingToFile.
        /// </summary>
        private const string SETTING_NODE_NAME = "SoftwareUpdateSetting";

        /// <summary>
        /// from configuration file - key  
        /// </summary>
        private const string MITEVEL_UPDATES = "MiteVelUpdates";

        /// <summary>
        /// from configuration file - key  
        /// </summary>
        private const string ENABLE_SELF_UPDATE = "EnableSelfUpdate";

        /// <summary>
        /// From configuration file - key
        /// </summary>
        private const string VAULE = "value";

        #endregion

        #region Private Variables

        /// <summary>
        /// Set once in the constructor; this is the live file that is read, written and copied
        /// into.
        /// </summary>
        private string _configFile = string.Empty;
        /// <summary>
        /// Set lazily in GetDefaultSettingVaule; it stays empty when no language path is available.
        /// </summary>
        private string _defaultConfigFile = string.Empty;

        /// <summary>
        /// Cached after the first successful lookup; an empty result is looked up again on the next
        /// call.
        /// </summary>
        private string _langregionPath = string.Empty;

        /// <summary>
        /// Filled by MEF composition; when it is null, GetLangregionPath resolves it from AppCore
        /// instead.
        /// </summary>
        [Import(typeof(ILocalizationSupport))]
        private ILocalizationSupport _localizationSupport;

        /// <summary>
        /// The audit-mode store. It stays null until the first audit-mode read or save.
        /// </summary>
        private MiteVelUpdateConfigSettings _configSettingTemp = null;

        #endregion

        #region Public Variables

        /// <summary>
        /// ConfigSettings
        /// </summary>
        public MiteVelUpdateConfigSettings ConfigSettings { get; set; }

        #endregion

        #region Construct

        /// <summary>
        /// Contruct
        /// </summary>
        public UpdateConfigSettingMgr()
        {
            // ConfigSettings holds the last values read or saved; GetConfigSetting updates it only
            // outside audit mode.
            ConfigSettings = new MiteVelUpdateConfigSettings();
            _configFile = Path.Combine(VCUtilities.VCPathManager.VCProgramDataPath, CONFIGURATION_FILE_NAME);
        }

        #endregion
  
        /// <summary>
        /// Get Update Config Setting.
        /// </summary>
        /// <returns>MiteVelUpdateConfigSettings</returns>
        public MiteVelUpdateConfigSettings GetConfigSetting()
        {
            // Always returns a new object, so callers can edit it without touching ConfigSettings
            // or the audit store.
            MiteVelUpdateConfigSettings configSettings = new MiteVelUpdateConfigSettings();
            if (VCUtilities.AuditMode.InAudit())
            {
                // On the first audit-mode read, the store is created fresh, and the returned
                // values are whatever a new MiteVelUpdateConfigSettings holds.
                if (_configSettingTemp == null)
                {
                    _configSettingTemp = new MiteVelUpdateConfigSettings();
                    _configSettingTemp = new MiteVelUpdateConfigSettings();

                    configSettings.MiteVelUpdates = _configSettingTemp.MiteVelUpdates;
                    configSettings.EnableSelfUpdate = _configSettingTemp.EnableSelfUpdate;
                }
                else
                {
                    configSettings.MiteVelUpdates = _configSettingTemp.MiteVelUpdates;
                    configSettings.EnableSelfUpdate = _configSettingTemp.EnableSelfUpdate;
                }
            }
            else
            {
                // Outside audit mode every call reads the file again and mirrors the result into
                // ConfigSettings.
                configSettings = ParseConfigurationFile();
                ConfigSettings.MiteVelUpdates = configSettings.MiteVelUpdates;
                ConfigSettings.EnableSelfUpdate = configSettings.EnableSelfUpdate;
            }

            return configSettings;
        }

        /// <summary>
        /// Save Config Setting.
        /// </summary>
        /// <param name="configSettings">MiteVelUpdateConfigSettings</param>
        public void SaveConfigSetting(MiteVelUpdateConfigSettings configSettings)
        {
            // Keeps the caller's object itself, so later changes the caller makes to it show
            // through ConfigSettings.
            ConfigSettings = configSettings;
            if (!VCUtilities.AuditMode.InAudit())
            {
                SaveSettingToFile(ConfigSettings, false);
            }
            else
            {
                if (_configSettingTemp == null)
                {
                    _configSettingTemp = new MiteVelUpdateConfigSettings();
                }

                // Copies the fields, so the audit store does not depend on the caller's object.
                _configSettingTemp.MiteVelUpdates = configSettings.MiteVelUpdates;
                _configSettingTemp.EnableSelfUpdate = configSettings.EnableSelfUpdate;
            }
        }

        /// <summary>
        /// Restore default setting.
        /// </summary>
        /// <returns>MiteVelUpdateConfigSettings</returns>
        public MiteVelUpdateConfigSettings RestoreConfigSetting()
        {
            // Reads the default values without copying the file or saving; SaveConfigSetting must
            // be called to persist them.
            return GetDefaultSettingVaule(false);
        }

        /// <summary>
        /// Cancel Config Setting.
        /// </summary>
        /// <returns>MiteVelUpdateConfigSettings</returns>
        public MiteVelUpdateConfigSettings Cancel()
        {
            // Outside audit mode this discards unsaved edits by reading the file again. In audit
            // mode it returns the stored values, or a new object if nothing was saved.
            MiteVelUpdateConfigSettings configSettings = new MiteVelUpdateConfigSettings();
            if (!VCUtilities.AuditMode.InAudit())
            {
                configSettings = GetConfigSetting();
            }
            else
            {
                if (_configSettingTemp != null)
                {
                    configSettings.MiteVelUpdates = _configSettingTemp.MiteVelUpdates;
                    configSettings.EnableSelfUpdate = _configSettingTemp.EnableSelfUpdate;
                }
            }
            return configSettings;
        }

        #region Private Methods

        private MiteVelUpdateConfigSettings GetDefaultSettingVaule(bool copyFlag)
        {
            MiteVelUpdateConfigSettings configSetting = new MiteVelUpdateConfigSettings();

            // Both settings default to true when the default file is absent or unreadable.
            configSetting.MiteVelUpdates = true;
            configSetting.EnableSelfUpdate = true;

            if (string.IsNullOrEmpty(_langregionPath))
            {
                _langregionPath = GetLangregionPath();
            }

            if (!string.IsNullOrEmpty(_langregionPath))
            {
                _defaultConfigFile = Path.Combine(_langregionPath, CONFIGURATION_FILE_NAME);
            }
           
            try
            {
                if (File.Exists(_defaultConfigFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(_defaultConfigFile);

                    // Each value comes from the first matching element's "value" attribute. If
                    // that element or attribute is absent, the lookup throws and the empty catch
                    // returns what was set so far, so later values and the copy are skipped.
                    XmlNodeList miteVelUpdates = doc.GetElementsByTagName(MITEVEL_UPDATES);
                    if (miteVelUpdates != null)
                    {
                        // Convert.ToBoolean accepts "true" or "false" in any case; other text
                        // throws and is caught the same way.
                        configSetting.MiteVelUpdates = Convert.ToBoolean(miteVelUpdates[0].Attributes[VAULE].Value);
                    }

                    XmlNodeList enableSelfUpdate = doc.GetElementsByTagName(ENABLE_SELF_UPDATE);
                    if (enableSelfUpdate != null)
                    {
                        configSetting.EnableSelfUpdate = Convert.ToBoolean(enableSelfUpdate[0].Attributes[VAULE].Value);
                    }

                    if (copyFlag)
                    {
                        // Reached only when the live file is missing; File.Copy without overwrite
                        // throws if the target exists or its folder is missing.
                        File.Copy(_defaultConfigFile, _configFile);
                    }
                }
            }
            catch
            { }

            return configSetting;
        }

        /// <summary>
        /// Parse configuration file
        /// </summary>
        /// <returns>MiteVelUpdateConfigSettings</returns>
        private MiteVelUpdateConfigSettings ParseConfigurationFile()
        {
            MiteVelUpdateConfigSettings configSetting = new MiteVelUpdateConfigSettings();
            configSetting.MiteVelUpdates = true;
            configSetting.EnableSelfUpdate = true;

            if (File.Exists(_configFile))
            {
                try
                {
                    StreamReader reader = new StreamReader(_configFile);
                    XmlReader xmlReader = XmlReader.Create(reader);
                    string temp;
                    // Streams through every node. If an element appears more than once, the last
                    // occurrence wins.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == MITEVEL_UPDATES)
                        {
                            // A missing attribute counts as false. Text that Boolean.Parse rejects
                            // throws, which stops parsing and keeps the values read so far.
                            temp = xmlReader[VAULE] ?? Boolean.FalseString;
                            configSetting.MiteVelUpdates = Boolean.Parse(temp);
                        }

                        if (xmlReader.NodeType == XmlNodeType.Element && xmlReader.Name == ENABLE_SELF_UPDATE)
                        {
                            temp = xmlReader[VAULE] ?? Boolean.FalseString;
                            configSetting.EnableSelfUpdate = Boolean.Parse(temp);
                        }
                    }

                    reader.Close();
                    xmlReader.Close();
                }
                catch
                { }
            }
            else
            {
                try
                {
                    // With no live file, the defaults are taken from the language folder and
                    // copied into place, so the next read and save find a file.
                    configSetting = GetDefaultSettingVaule(true);
                }
                catch
                { }
            }

            return configSetting;
        }

        /// <summary>
        /// Save setting to file.
        /// </summary>
        /// <param name="setting">MiteVelUpdateConfigSettings</param>
        /// <param name="restore">restore default</param>
        private void SaveSettingToFile(MiteVelUpdateConfigSettings setting, bool restore)
        {
            // Local names are shifted: enableSelfUpdate holds MiteVelUpdates and
            // enableAutoCheckUpdate holds EnableSelfUpdate, matching the order of the child
            // elements in the file.
            string miteVelUpdates = string.Empty;
            // Example: MiteVelUpdates true and EnableSelfUpdate false write value="true" on the
            // first child and value="false" on the second.
            string enableSelfUpdate = "false";
            string enableAutoCheckUpdate = "false";

            if (setting.MiteVelUpdates)
            {
                enableSelfUpdate = "true";
            }

            if (setting.EnableSelfUpdate)
            {
                enableAutoCheckUpdate = "true";
            }

            try
            {
                XMLWrapper xml = new XMLWrapper();

                // Only an existing file is updated; if it is missing, nothing is saved and no
                // error is raised.
                if (File.Exists(_configFile))
                {
                    if (xml.LoadXmlFile(_configFile))
                    {
                        XMLWrapper child = xml.FindChild(SETTING_NODE_NAME);

                        if (child != null)
                        {
                            // The two values are written to the first child and its next sibling
                            // in turn, so the file's child order must match this order.
                            if (child.FirstChild2())
                            {
                                child = SetChildNodeVaule(child, enableSelfUpdate);
                                child = SetChildNodeVaule(child, enableAutoCheckUpdate);
                            }
                        }
                        xml.GetRoot2();
                        xml.SaveXml(_configFile);
                    }
                }
            }
            catch
            { }
        }

        /// <summary>
        /// Set child node value
        /// </summary>
        /// <param name="xml">XMLWrapper, specify the attribute</param>
        /// <param name="value">value, specify for setting</param>
        /// <returns>XMLWrapper</returns>
        private XMLWrapper SetChildNodeVaule(XMLWrapper xml, string value)
        {
            // Tolerates null and returns the next sibling so calls can chain. An empty value skips
            // the update but still advances.
            if (xml != null)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    xml.UpdateAttribute(VAULE, value);
                }
                xml = xml.NextSibling();
            }

            return xml;
        }

        /// <summary>
        /// Get the installed path of VU's current language resource file
        /// </summary>
        /// <returns>path</returns>
        private string GetLangregionPath()
        {
              // Falls back to the service locator when the MEF import is absent, for example when
              // the class is created with new.
              if (_localizationSupport == null)
              {
                  _localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
              }

              return _localizationSupport.GetLangPath();
        }

        #endregion
    }
    #endregion
}
