/*
 * Contract to read, save, restore or cancel HDDConfigSettings, with a change event.
 */
using System;

namespace AdvancedToolsAPI
{
    /// <summary>
    /// Inside this namespace, this parameterless delegate is used in place of System.EventHandler.
    /// </summary>
    public delegate void EventHandler();
    public interface IHDDConfigSettingManager
    {
        HDDConfigSettings GetConfigSetting();
        void SaveConfigSetting(HDDConfigSettings configSettings);
        HDDConfigSettings RestoreConfigSetting();
        HDDConfigSettings Cancel();

        event EventHandler OnConfigChanged;
    }
}
