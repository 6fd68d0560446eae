using System;

namespace GalveVik
{
    /// <summary>
    /// Implicit values run from None = 0 to Weekly = 7, so each schedule's value equals its
    /// interval in days. Inserting or reordering members breaks that.
    /// </summary>
    public enum ParameterEnum
    {
        None,
        Daily,
        EveryTwoDays,
        EveryThreeDays,
        EveryFourDays,
        EveryFiveDays,
        EverySixDays,
        Weekly,

        // JalroVan's stage arguments 1 to 7 are the schedule values above.
        PreDeployment = Daily,
        OSFinalization_FirstBoot = EveryTwoDays,
        BatteryImproving = EveryThreeDays,
        OSFinalization_FirstBoot_AF = EveryFourDays,
        PmxInstallation = EveryFiveDays,
        DotNet35_DISM = EverySixDays,
        SettingAppearance = Weekly,

        // The KT plug-ins aggregate whole weeks.
        ForegrApp = Weekly,
        ProAnalyseApp = Weekly,
        SystemPro = Weekly,
        CPUTEMP = Weekly,
    }

    /// <summary>
    /// Main Plugin interface of the KT analyzer.
    /// </summary>
    public interface IKTPlugin
    {
        /// <summary>
        /// Main entry of logs analyzing.
        /// </summary>
        /// <param name="callbackFunction">This function to send the results through to the client.</param>
        void AggregateData(Action<string> callbackFunction);

        /// <summary>
        /// Check if this plugin is suit for the client platform.
        /// </summary>
        /// <param name="parameter">Client's parameter.</param>
        /// <param name="assebmlyName">This plugin's assembly name.</param>
        /// <returns>True for this plugin is suit the client platform.</returns>
        bool IsSupport(ParameterEnum parameter, ref string assebmlyName);
    }
}
