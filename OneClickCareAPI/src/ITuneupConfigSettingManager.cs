/*
 * Declares the same load, save, restore and cancel cycle for tune-up settings, each returning
 * settings except save.
 */
namespace OneClickCareAPI
{
    public interface ITuneupConfigSettingManager
    {
        TuneupConfigSettings GetConfigSetting();
        void SaveConfigSetting(TuneupConfigSettings configSettings);
        TuneupConfigSettings RestoreConfigSetting();
        TuneupConfigSettings Cancel();

    }
}
