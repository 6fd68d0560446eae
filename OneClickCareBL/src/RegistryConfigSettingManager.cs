using System.ComponentModel.Composition;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// Saves the settings to Config\RegistryConfigSettings.xml in the program data folder. Restore gives the
    /// default settings and Cancel the last saved ones; neither writes the file.
    /// </summary>
    [Export(typeof(IRegistryConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegistryConfigSettingManager : IRegistryConfigSettingManager
    {
        private static string FilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, "Config", "RegistryConfigSettings.xml"); }
        }

        public RegistryConfigSettings GetConfigSetting()
        {
            return SettingsFile.Load<RegistryConfigSettings>(FilePath);
        }

        public void SaveConfigSetting(RegistryConfigSettings configSettings)
        {
            SettingsFile.Save(FilePath, configSettings);
        }

        public RegistryConfigSettings RestoreConfigSetting()
        {
            return new RegistryConfigSettings();
        }

        public RegistryConfigSettings Cancel()
        {
            return GetConfigSetting();
        }
    }
}
