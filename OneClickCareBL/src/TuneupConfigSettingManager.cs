using System.ComponentModel.Composition;
using System.IO;
using MiteVel.Utilities.VCUtilities;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// Saves the settings to Config\TuneupConfigSettings.xml in the program data folder. Restore gives the
    /// default settings and Cancel the last saved ones; neither writes the file.
    /// </summary>
    [Export(typeof(ITuneupConfigSettingManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TuneupConfigSettingManager : ITuneupConfigSettingManager
    {
        private static string FilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, "Config", "TuneupConfigSettings.xml"); }
        }

        public TuneupConfigSettings GetConfigSetting()
        {
            return SettingsFile.Load<TuneupConfigSettings>(FilePath);
        }

        public void SaveConfigSetting(TuneupConfigSettings configSettings)
        {
            SettingsFile.Save(FilePath, configSettings);
        }

        public TuneupConfigSettings RestoreConfigSetting()
        {
            return new TuneupConfigSettings();
        }

        public TuneupConfigSettings Cancel()
        {
            return GetConfigSetting();
        }
    }
}
