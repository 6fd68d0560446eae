/*
 * Loads, saves, restores and rolls back two message-notification switches kept in an XML config
 * file under the program-data path, holding the current values in the public ConfigSettings
 * object. GetConfigSetting seeds the file from language-folder defaults when it is missing, then
 * parses it, reading only once while in audit mode. SaveConfigSetting snapshots the previous
 * values, replaces ConfigSettings and writes the file outside audit mode; when the PreInstall
 * setting is "true" it also pushes the values to a COM update agent created in the constructor.
 * Cancel returns the snapshot in audit mode and rereads the file otherwise, and
 * RestoreConfigSetting returns language defaults without storing them.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Localization;

namespace MessageBL
{
    /// <summary>
    /// Message Center Settings Handling.
    /// </summary>
    [Export(typeof(IMessageConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageConfigSettingManager : IMessageConfigSettingManager
    {
        /// <summary>
        /// Configuration Filename.
        /// </summary>
        private const string CONFIGURATION_FILE_NAME = @"Config\NotificationSetting.config";

        /// <summary>
        /// Bare file name, used both to seed the program-data copy and to build the default path
        /// inside the language folder.
        /// </summary>
        private const string CONFIG_NAME = "NotificationSetting.config";

        /// <summary>
        /// Key name for NotifyNewInfoAtRegularIntervals config setting
        /// </summary>
        private const string NOTIFY_NEWINFO_ATREGULARINTERVALS = "NotifyNewInfoAtRegularIntervals";

        /// <summary>
        /// Key name for NotifyOnlyHighPriorityInformation config setting
        /// </summary>
        private const string NOTIFY_ONLYHIGHPRIORITYINFORMATION = "NotifyOnlyHighPriorityInformation";

        /// <summary>
        /// The key name for NotifyConnectionPay
        /// </summary>
        private const string NOTIFY_CONNECTION_PAY = "NotifyConnectionPay";

        /// <summary>
        /// Attribute on each setting element that holds its true/false text.
        /// </summary>
        private const string VAULE = "value";
        
        /// <summary>
        /// The name of the Node in the XML file 
        /// </summary>
        private const string SETTING_NODE_NAME = "NotificationSetting";
        #region Instance Variable Declaration

        /// <summary>
        /// Full program-data config path, read by the parsers and rewritten by SaveSettingToFile.
        /// </summary>
        private string _configFile = VCPathManager.VCProgramDataPath + CONFIGURATION_FILE_NAME;

        private string _langregionPath = VCPathManager.VCProgramFilesPath + "langregion\\";

        #region Imports

        /// <summary>
        /// Configuration Manager
        /// </summary>
        [Import]
        private IConfigManager _iconfiguration;

        /// <summary>
        /// The localization support
        /// </summary>
        [Import]
        private ILocalizationSupport _iLocalSupport;

        #endregion

        #endregion

        #region Constructor

        public MessageConfigSettingManager()
        {
            try
            {
#pragma warning disable 618
                _objectVUpdate = (VUAgentLib.MiteVelObject)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("FF400668-95B6-41CA-922E-125E5482B0B7")));
#pragma warning restore 618
            }
            catch
            {
                _objectVUpdate = null;
            }
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the config setting.
        /// </summary>
        /// <returns>returns the configuration setting</returns>
        public MessageConfigSettings GetConfigSetting()
        {
            var preInstall = false;
            var preInstallExist = false;
            var preInstallValue = false;
            // When the file is missing, defaults are copied from the language path. If
            // localization support is absent nothing is copied, and ParseConfigurationFile's
            // missing-file branch supplies defaults instead.
            if (!File.Exists(_configFile))
            {
                if (_iLocalSupport != null)
                {
                    string strLangpath = _iLocalSupport.GetLangPath();
                    VCCommonFunc.Instance.CopyDefaultSetting(CONFIG_NAME, strLangpath);
                }
            }

            try
            {
                string configValue = String.Empty;
                
                //If On Audit OS, only read from config
                if (AuditMode.InAudit())
                {
                    // In audit mode the file is parsed only on the first call. Later calls return
                    // ConfigSettings as it stands, including values set by SaveConfigSetting that
                    // were never written to disk.
                    if (! _bFlag)
                    {
                        if (_iconfiguration != null)
                        { 
                            configValue = _iconfiguration.GetConfig("MiteVelUpdate", "PreInstall", null);
                        }

                        if (configValue != null && configValue.ToLowerInvariant().Equals("true"))
                        {
                            preInstall = false;
                        }
                        if (!preInstall)
                        {
                            ParseConfigurationFile(_configFile);
                        }
                        _bFlag = true;

                        // Snapshot of what was read; Cancel returns these values in audit mode.
                        _notifyNewInfoAtRegularIntervals = ConfigSettings.NotifyNewInfoAtRegularIntervals;
                        _notifyOnlyHighPriorityInformation = ConfigSettings.NotifyOnlyHighPriorityInformation;
                    }
                }
                else
                {
                    // Outside audit mode the file is parsed on every call, so in-memory values
                    // that were never saved are replaced by the file's values.
                    if (_iconfiguration != null)
                    { 
                        configValue = _iconfiguration.GetConfig("MiteVelUpdate", "PreInstall", null);
                    }

                    if (configValue != null && configValue.ToLowerInvariant().Equals("true"))
                    {
                        preInstall = false;
                    }
                    if (!preInstall)
                    {
                        ParseConfigurationFile(_configFile);
                    }

                }
            }
            catch
            {
                // Parse errors are absorbed; ConfigSettings keeps whatever values had been set
                // before the throw.
                preInstall = false;
            }

            // Returns the shared field itself, not a copy, so a caller that edits it changes this
            // manager's state.
            return ConfigSettings;
        }

        /// <summary>
        /// Save the Settings  to the config file.
        /// </summary>
        /// <param name="configSettings">the settings to be saved</param>
        [HandleProcessCorruptedStateExceptions]
        public void SaveConfigSetting(MessageConfigSettings configSettings)
        {
            // HandleProcessCorruptedStateExceptions lets the AccessViolationException catch below
            // receive that exception from the COM call on .NET Framework 4 and later; otherwise
            // the runtime would not deliver it to managed catch blocks.
            try
            {
                string configValue = String.Empty;
                
                if (_iconfiguration != null)
                {
                 configValue = _iconfiguration.GetConfig("MiteVelUpdate", "PreInstall", null);
                }
                // The agent is updated only when the PreInstall setting equals "true" ignoring
                // case and the machine is not in audit mode; the setting numbers 4 and 5 are
                // passed as they stand.
                if (configValue != null && configValue.ToLowerInvariant().Equals("true"))
                {
                    if (!AuditMode.InAudit())
                    {
                        _objectVUpdate.SetUpdateSetting(4, configSettings.NotifyNewInfoAtRegularIntervals);
                        _objectVUpdate.SetUpdateSetting(5, configSettings.NotifyOnlyHighPriorityInformation);
                    }
                }
            }
            catch (AccessViolationException)
            {
            }
            catch (Exception)
            {
            }

            // The snapshot is taken from the old ConfigSettings before it is replaced, which is
            // how Cancel in audit mode returns the values in effect before this save.
            _notifyNewInfoAtRegularIntervals = ConfigSettings.NotifyNewInfoAtRegularIntervals;
            _notifyOnlyHighPriorityInformation = ConfigSettings.NotifyOnlyHighPriorityInformation;
            // Keeps the caller's object by reference, so later edits to it also change
            // ConfigSettings.
            ConfigSettings = configSettings;

            if (!AuditMode.InAudit())
            {
                // In audit mode the new values live only in memory.
                SaveSettingToFile(configSettings);
            }           
        }

        /// <summary>
        /// Restores the config setting.
        /// </summary>
        public MessageConfigSettings RestoreConfigSetting()
        {
            // copyFlag false: defaults are read but not copied into program-data, and
            // ConfigSettings is not changed.
            return GetDefaultSettingVaule(false);
        }

        #region Private Methods
        private MessageConfigSettings GetDefaultSettingVaule(bool copyFlag)
        {
            // Built-in values that apply when the language file is absent or lacks an entry.
            MessageConfigSettings messageConfigSettings = new MessageConfigSettings
            {
                NotifyNewInfoAtRegularIntervals = true,
                NotifyOnlyHighPriorityInformation = false
            };
            string strDefaultConfigFile = string.Empty;
            if (_iLocalSupport != null)
            {
                string strLangpath = _iLocalSupport.GetLangPath();
                // Prefixes the config folder, so a language path L gives
                // L\Config\NotificationSetting.config.
                System.Text.StringBuilder tmpConfigFileName = new System.Text.StringBuilder(CONFIG_NAME);
                tmpConfigFileName = tmpConfigFileName.Insert(0, "Config\\");
                strDefaultConfigFile = Path.Combine(strLangpath, tmpConfigFileName.ToString());
            }
            if (File.Exists(strDefaultConfigFile))
            {
                StreamReader reader = new StreamReader(strDefaultConfigFile);
                XmlReader xml = XmlReader.Create(reader);
                // Every node is visited and matched by name, so if a name appears more than once
                // the last one read wins.
                while (xml.Read())
                {
                    string strValue;
                    #region Read Configuration Settings from Configuration File

                    try
                    {
                        if (xml.Name == NOTIFY_NEWINFO_ATREGULARINTERVALS)
                        {
                            // A missing value attribute counts as false. Boolean.Parse ignores
                            // case, and text it rejects throws into the catch, which keeps the
                            // previous value.
                            if (xml[VAULE] == null)
                            {
                                strValue = Boolean.FalseString;
                            }
                            else
                            {
                                strValue = xml[VAULE];
                            }
                            
                            messageConfigSettings.NotifyNewInfoAtRegularIntervals = Boolean.Parse(strValue);
                        }

                        if (xml.Name == NOTIFY_ONLYHIGHPRIORITYINFORMATION)
                        {
                            if (xml[VAULE] == null)
                            {
                                strValue = Boolean.FalseString;
                            }
                            else
                            {
                                strValue = xml[VAULE];
                            }
                            
                            messageConfigSettings.NotifyOnlyHighPriorityInformation = Boolean.Parse(strValue);
                        }                       
                    }
                    catch
                    {
                    }

                    #endregion
                }
                reader.Close();
                xml.Close();

                // Seeds the program-data copy only when asked to and only when the default file
                // exists, creating the config folder first if needed.
                if (copyFlag && !File.Exists(_configFile))
                {
                    // The folder is everything before the last backslash of the config path.
                    string configDir = _configFile.Substring(0, _configFile.LastIndexOf("\\"));
                    if (!Directory.Exists(configDir))
                    {
                        Directory.CreateDirectory(configDir);
                    }

                    File.Copy(strDefaultConfigFile, _configFile);
                }
            }

            return messageConfigSettings;
        }

        private void ParseConfigurationFile(string configFile)
        {
            // Resets to defaults before reading, so entries missing from the file fall back to
            // true and false.
            ConfigSettings.NotifyNewInfoAtRegularIntervals = true;
            ConfigSettings.NotifyOnlyHighPriorityInformation = false;

            if (File.Exists(configFile))
            {
                StreamReader reader = new StreamReader(configFile);
                XmlReader xml = XmlReader.Create(reader);
                while (xml.Read())
                {
                    string strValue;
                    #region Read Configuration Settings from Configuration File
                    
                    try
                    {
                        if (xml.Name == NOTIFY_NEWINFO_ATREGULARINTERVALS)
                        {
                            if (xml[VAULE] == null)
                            {
                                strValue = Boolean.FalseString;
                            }
                            else
                            {
                                strValue = xml[VAULE];
                            }
                            ConfigSettings.NotifyNewInfoAtRegularIntervals = Boolean.Parse(strValue);
                        }

                        if (xml.Name == NOTIFY_ONLYHIGHPRIORITYINFORMATION)
                        {                           
                            if (xml[VAULE] == null)
                            {
                                strValue = Boolean.FalseString;
                            }
                            else
                            {
                                strValue = xml[VAULE];
                            }
                            ConfigSettings.NotifyOnlyHighPriorityInformation = Boolean.Parse(strValue);
                        }

                    }
                    catch
                    {
                    }
                    #endregion
                }
                reader.Close();
                xml.Close();
            }
            else
            {
                try
                {
                    // A missing file is replaced by language defaults copied into place, so the
                    // next call finds it; if that throws, the reset values above remain.
                    ConfigSettings = GetDefaultSettingVaule(true);
                }
                catch
                {
                }
            }
            
        }

        private void SaveSettingToFile(MessageConfigSettings setting)
        {
            // Booleans become lowercase text, the form Boolean.Parse reads back.
            string isNotifyInfo = "false";
            string isNotifyPriInfo = "false";
            string isNotifyConnectpay = "false";
            if (setting.NotifyNewInfoAtRegularIntervals)
            {
                isNotifyInfo = "true";
            }
            if (setting.NotifyOnlyHighPriorityInformation)
            {
                isNotifyPriInfo = "true";
            }

            XMLWrapper xwConfig = new XMLWrapper();
            // Only an existing file that loads is updated; otherwise nothing is written and no
            // file is created.
            if (File.Exists(_configFile) && xwConfig.LoadXmlFile(_configFile))
            {
                XMLWrapper xwNotificationSetting = xwConfig.FindChild(SETTING_NODE_NAME);
                if (xwNotificationSetting != null)
                {
                    // Children are addressed by position, not name: first the interval flag,
                    // second the high-priority flag, third the connection-pay flag. Reordering the
                    // elements in the file would write values to the wrong settings.
                    XMLWrapper xwNewNotify = xwNotificationSetting.GetChild(0);
                    if ( xwNewNotify != null)
                    {
                        xwNewNotify.UpdateAttribute(VAULE, isNotifyInfo);
                    }
                    xwNewNotify = xwNotificationSetting.GetChild(1);
                    if (xwNewNotify != null)
                    {
                        xwNewNotify.UpdateAttribute(VAULE, isNotifyPriInfo);
                    }
                    xwNewNotify = xwNotificationSetting.GetChild(2);
                    if (xwNewNotify != null)
                    {
                        // isNotifyConnectpay is never changed in this method, so the third child
                        // is written as false.
                        xwNewNotify.UpdateAttribute(VAULE, isNotifyConnectpay);
                    }
                }
                // The document is saved even when the setting node was not found.
                xwConfig.SaveXml(_configFile);
            }
        }
        #endregion

        #region Instance Variables

        #region Public Variables

        /// <summary>
        /// Configuration Data.
        /// </summary>
        public MessageConfigSettings ConfigSettings = new MessageConfigSettings();

        #endregion

        #region Private Variables

        /// <summary>
        /// Set after the first audit-mode parse so later audit-mode reads skip the file.
        /// </summary>
        private bool _bFlag = false;

        private VUAgentLib.MiteVelObject _objectVUpdate = null;
        /// <summary>
        /// Values in effect before the last save (or at the first audit-mode read), used by Cancel
        /// in audit mode.
        /// </summary>
        private bool _notifyNewInfoAtRegularIntervals = false;
        private bool _notifyOnlyHighPriorityInformation = false;

        #endregion

        #endregion

        #endregion

        #region IMessageConfigSetting Members


        public MessageConfigSettings Cancel()
        {
            MessageConfigSettings messageConfigSettings = new MessageConfigSettings();
            // In audit mode the file was never written, so the snapshot is the only record of the
            // prior values; it also replaces ConfigSettings.
            if (AuditMode.InAudit())
            {
                messageConfigSettings.NotifyNewInfoAtRegularIntervals = _notifyNewInfoAtRegularIntervals;
                messageConfigSettings.NotifyOnlyHighPriorityInformation = _notifyOnlyHighPriorityInformation;
                ConfigSettings = messageConfigSettings;
            }
            else
            {
                // Outside audit mode, rereading the file discards any unsaved in-memory changes.
                messageConfigSettings = GetConfigSetting();
            }

            return messageConfigSettings;
        }

        #endregion
    }
}
