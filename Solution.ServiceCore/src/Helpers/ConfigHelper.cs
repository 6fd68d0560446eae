/*
 * Resolves and caches the service's folder and file paths under the machine-wide common
 * application data folder. Each property builds its path on first access, stores it in a static
 * field and, for folders, creates the directory. Later reads return the cached path without
 * checking the disk again. Plugin settings are read from a configuration file placed next to the
 * plugin assembly.
 */
using System.Configuration;
using System.IO;
using System.Reflection;

namespace Solution.ServiceCore.Helpers
{
    public class ConfigHelper
    {
        /// <summary>
        /// Each field stays null until its property is first read. After that the cached path is
        /// reused.
        /// </summary>
        private static string _dataFolder;
        private static string _inferenceFolder;
        private static string _knowledgeStoreFolder;
        private static string _userContextFullPath;
        private static string _logsFolder;
        private static string _pluginsFolder;
        private static string _scriptsFolder;
        private static string _symptomsFolder;
        private static string _tempKnowledgeStoreFolder;

        public static string DataFolder
        {
            get
            {
                // Both null and empty count as unset here, while the other properties test only
                // for null.
                if (string.IsNullOrEmpty(_dataFolder))
                {
                    _dataFolder = Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                         @"Sony Corporation\VAIO Care");
                    EnforceDirectory(_dataFolder);
                }
                return _dataFolder;
            }
        }

        public static string InferencesFolder
        {
            get
            {
                if (_inferenceFolder == null)
                {
                    _inferenceFolder = Path.Combine(DataFolder, "Inferences");
                    EnforceDirectory(_inferenceFolder);
                }
                return _inferenceFolder;
            }
        }

        public static string KnowledgeStoreFolder
        {
            get
            {
                if (_knowledgeStoreFolder == null)
                {
                    _knowledgeStoreFolder = Path.Combine(DataFolder, "KnowledgeStore");
                    EnforceDirectory(_knowledgeStoreFolder);
                }
                return _knowledgeStoreFolder;
            }
        }

        public static string TempKnowledgeStoreFolder
        {
            get
            {
                if (_tempKnowledgeStoreFolder == null)
                {
                    // Shares the data folder itself, with no subfolder of its own.
                    _tempKnowledgeStoreFolder = DataFolder;
                }
                return _tempKnowledgeStoreFolder;
            }
        }

        public static string UserContextFullPath
        {
            get
            {
                if (_userContextFullPath == null)
                {
                    // A file path, not a directory, so nothing is created for it. Reading it still
                    // creates the KnowledgeStore folder through KnowledgeStoreFolder.
                    _userContextFullPath = Path.Combine(KnowledgeStoreFolder, "UserContext.ttl");
                }
                return _userContextFullPath;
            }
        }

        public static string LogsFolder
        {
            get
            {
                if (_logsFolder == null)
                {
                    _logsFolder = Path.Combine(DataFolder, "Logs");
                    EnforceDirectory(_logsFolder);
                }
                return _logsFolder;
            }
        }

        public static string PluginsFolder
        {
            get
            {
                if (_pluginsFolder == null)
                {
                    _pluginsFolder = Path.Combine(DataFolder, "Plugins");
                    EnforceDirectory(_pluginsFolder);
                }
                return _pluginsFolder;
            }
        }

        public static string ScriptsFolder
        {
            get
            {
                if (_scriptsFolder == null)
                {
                    _scriptsFolder = Path.Combine(DataFolder, "Scripts");
                    EnforceDirectory(_scriptsFolder);
                }
                return _scriptsFolder;
            }
        }

        public static string SymptomsFolder
        {
            get
            {
                if (_symptomsFolder == null)
                {
                    _symptomsFolder = Path.Combine(DataFolder, "Symptoms");
                    EnforceDirectory(_symptomsFolder);
                }
                return _symptomsFolder;
            }

            // An assigned folder replaces the default and is not created on disk. Assigning null
            // restores the default, which is built on the next read.
            set
            {
                _symptomsFolder = value;
            }
        }

        /// <summary>
        /// Looks for the assembly's full file path with ".config" appended. For example,
        /// Plugins\A.dll maps to Plugins\A.dll.config.
        /// </summary>
        public static System.Configuration.Configuration GetPluginConfig(Assembly plugin)
        {
            // Returns null if there is no plugin config
            string configFile = plugin.Location + ".config";
            if (!System.IO.File.Exists(configFile))
                return null;
            ExeConfigurationFileMap map = new ExeConfigurationFileMap { ExeConfigFilename = configFile };
            return ConfigurationManager.OpenMappedExeConfiguration(map, ConfigurationUserLevel.None);
        }

        /// <summary>
        /// Returns null both when the config file is missing and when the key is absent from
        /// appSettings.
        /// </summary>
        public static string GetPluginConfigValue(Assembly plugin, string configKey)
        {
            System.Configuration.Configuration config = ConfigHelper.GetPluginConfig(plugin);
            if (config == null)
                return null;
            KeyValueConfigurationElement configValue = config.AppSettings.Settings[configKey];
            if (configValue != null)
                return configValue.Value;
            return null;
        }

        /// <summary>
        /// Directory.CreateDirectory also creates any missing parent folders.
        /// </summary>
        private static void EnforceDirectory(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
    }
}
