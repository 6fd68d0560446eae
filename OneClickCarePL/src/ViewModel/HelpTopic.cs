/*
 * Maps a status category and an optional topic string to a numeric help index. The category sets a
 * base value, and a recognised topic replaces it.
 */
namespace OneClickCarePL.ViewModel
{
    public class HelpTopic
    {
        /// <summary>
        /// The string values, not the constant names, are what GetHelpIndex matches, and some
        /// differ from their names (BackupFiles is "WindowsBackup", CreateRecoveryMedia is
        /// "CreateRecoveryDiscs"), so callers should pass these constants rather than literal
        /// names. Performance and RegistryCleaner have no case in GetHelpIndex, so passing them
        /// yields only the category base.
        /// </summary>
        public const string Firewall = "Firewall";
        public const string AntiVirus = "Antivirus";
        public const string AntiSpyware = "Antispyware";
        public const string WindowsUpdate = "WindowsUpdate";
        public const string PelvovanUpdate = "PELVOVANUpdate";
        public const string InternetConnectivity = "InternetConnectivity";
        public const string InternetSecuritySettings = "InternetSecuritySettings";
        public const string WindowsAutomaticUpdateSettings = "WindowsAutomaticUpdatesettings";
        public const string UserAccountControlSettings = "UserAccountControlsettings";
        public const string WindowsRestorePoint = "WindowsRestorePoint";
        public const string DeviceManager = "DeviceManager";
        public const string BackupFiles = "WindowsBackup";
        public const string CreateRecoveryMedia = "CreateRecoveryDiscs";
        public const string Vhd = "VHD";
        public const string DiskDefragmenter = "DiskDefragmenter";
        public const string DiskCleaner = "DiskCleaner";
        public const string RegistryDefragmenter = "RegistryDefragmenter";
        public const string RegistryCleaner = "RegistryCleaner";
        public const string Performance = "Performance";
        public const string BatteryCareFunction = "BatteryCareFunction";
        public const string BatteryHealth = "BatteryHealth";
        public const string MostCpuIntensivePrograms = "MostCPUIntensivePrograms";
        public const string MostFrequentlyUsedApplications = "MostFrequentlyUsedApplications";
        public const string MostIntensiveBackgroundPrograms = "MostIntensiveBackgroundPrograms";
        public const string WindowsStartupTime = "WindowsStartupTime";
        public const string WindowsShutdownTime = "WindowsShutdownTime";
        public const string TotalStartupApplications = "TotalStartupApplications";
        public const string ApplicationFailures = "ApplicationFailures";
        public const string WindowsFailures = "WindowsFailures";
        public const string CPUAvailable = "CPUAvailable";
        public const string DiskBandwidth = "DiskBandwidth";
        public const string NetworkBandwidth = "NetworkBandwidth";
        public const string NetworkInfo = "NetworkInfo";
        public const string HddUsage = "HDDUsage";
        public const string MemoryCompactor = "MemoryCompactor";
        public const string ProgramAccelerator = "ProgramAccelerator";
        public const string NetworkOptimizer = "NetworkOptimizer";

        /// <summary>
        /// The result comes in two steps. The category picks 20200, 20300 or 20400, and then a
        /// matching topic overwrites that value whatever the category was. For example, (Security,
        /// Firewall) gives 20303, (Performance, RegistryCleaner) keeps 20200 because that topic is
        /// unmatched, and (Security, DiskCleaner) gives 20207 even though that number sits in the
        /// Performance range. An unknown topic with an unlisted category returns 0.
        /// </summary>
        public static int GetHelpIndex(StatusType type, string helpTopic)
        {
            int helpIndex = 0;


            // Any StatusType other than these three leaves the base at 0.
            switch (type)
            {
                case StatusType.Performance:
                    helpIndex = 20200;
                    break;
                case StatusType.Security:
                    helpIndex = 20300;
                    break;
                case StatusType.SystemSettings:
                    helpIndex = 20400;
                    break;
            }

            // With a null or empty topic, only the category decides the result, so a page without
            // a specific topic gets its category's index.
            if (string.IsNullOrEmpty(helpTopic))
                return helpIndex;

            // A C# string switch compares exactly and is case-sensitive, so "firewall" would not
            // match Firewall and would fall back to the category base.
            switch (helpTopic)
            {
                case Firewall:
                    helpIndex = 20303;
                    break;
                case AntiVirus:
                    helpIndex = 20302;
                    break;
                case AntiSpyware:
                    helpIndex = 20301;
                    break;
                case WindowsUpdate:
                    helpIndex = 20305;
                    break;
                case PelvovanUpdate:
                    helpIndex = 20304;
                    break;
                case InternetConnectivity:
                    helpIndex = 20404;
                    break;
                case InternetSecuritySettings:
                    helpIndex = 20405;
                    break;
                case WindowsAutomaticUpdateSettings:
                    helpIndex = 20407;
                    break;
                case UserAccountControlSettings:
                    helpIndex = 20406;
                    break;
                case WindowsRestorePoint:
                    helpIndex = 20408;
                    break;
                case DeviceManager:
                    helpIndex = 20403;
                    break;
                case BackupFiles:
                    helpIndex = 20401;
                    break;
                case CreateRecoveryMedia:
                    helpIndex = 20402;
                    break;
                case Vhd:
                    // Vhd is the one topic that maps outside the 20200 to 20400 ranges the
                    // categories use.
                    helpIndex = 60100;
                    break;
                case DiskDefragmenter:
                    helpIndex = 20208;
                    break;
                case DiskCleaner:
                    helpIndex = 20207;
                    break;
                case RegistryDefragmenter:
                    helpIndex = 20216;
                    break;
                case BatteryCareFunction:
                    helpIndex = 20202;
                    break;
                case BatteryHealth:
                    helpIndex = 20203;
                    break;
                case MostCpuIntensivePrograms:
                    helpIndex = 20210;
                    break;
                case MostFrequentlyUsedApplications:
                    helpIndex = 20211;
                    break;
                case MostIntensiveBackgroundPrograms:
                    helpIndex = 20212;
                    break;
                case WindowsStartupTime:
                    helpIndex = 20220;
                    break;
                case WindowsShutdownTime:
                    helpIndex = 20219;
                    break;
                case TotalStartupApplications:
                    helpIndex = 20217;
                    break;
                case ApplicationFailures:
                    helpIndex = 20201;
                    break;
                case WindowsFailures:
                    helpIndex = 20218;
                    break;
                case NetworkBandwidth:
                    helpIndex = 20213;
                    break;
                case DiskBandwidth:
                    helpIndex = 20206;
                    break;
                case CPUAvailable:
                    helpIndex = 20204;
                    break;
                case NetworkInfo:
                    helpIndex = 20214;
                    break;
                case HddUsage:
                    helpIndex = 20209;
                    break;
                case MemoryCompactor:
                    helpIndex = 20223;
                    break;
                case ProgramAccelerator:
                    helpIndex = 20222;
                    break;
                case NetworkOptimizer:
                    helpIndex = 20221;
                    break;
            }
            return helpIndex;
        }

    }
}
