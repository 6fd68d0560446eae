/*
 * Declares get, save, restore and cancel operations on MiteVelUpdateConfigSettings; only save
 * takes settings in, and the other three each return a settings object.
 */
namespace DorvoRia
{
    public interface IMiteVelUpdateConfigSettingManager
    {
        MiteVelUpdateConfigSettings GetConfigSetting();

        void SaveConfigSetting(MiteVelUpdateConfigSettings configSettings);

        MiteVelUpdateConfigSettings RestoreConfigSetting();

        MiteVelUpdateConfigSettings Cancel();
    }
}
