/*
 * Declares how registry settings are loaded, saved, restored and cancelled, each returning the
 * resulting settings except save.
 */
namespace OneClickCareAPI
{
    public interface IRegistryConfigSettingManager
    {
        RegistryConfigSettings GetConfigSetting();
        void SaveConfigSetting(RegistryConfigSettings configSettings);
        RegistryConfigSettings RestoreConfigSetting();
        RegistryConfigSettings Cancel();

    }
}
