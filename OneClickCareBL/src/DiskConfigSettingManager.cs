using System.ComponentModel.Composition;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// Saves the settings to Config\DiskConfigSettings.xml in the program data folder. Restore gives the
    /// default settings and Cancel the last saved ones; neither writes the file.
    /// </summary>
    [Export(typeof(IDiskConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class DiskConfigSettingManager : IDiskConfigSettingManager
    {
        private static string FilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, "Config", "DiskConfigSettings.xml"); }
        }

        public DiskConfigSettings GetConfigSetting()
        {
            return SettingsFile.Load<DiskConfigSettings>(FilePath);
        }

        public void SaveConfigSetting(DiskConfigSettings configSettings)
        {
            SettingsFile.Save(FilePath, configSettings);
        }

        public DiskConfigSettings RestoreConfigSetting()
        {
            return new DiskConfigSettings();
        }

        public DiskConfigSettings Cancel()
        {
            return GetConfigSetting();
        }
    }
}
