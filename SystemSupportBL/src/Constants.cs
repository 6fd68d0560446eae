/*
 * Holds the string constants this namespace shares: the XML tag names used when the system
 * information file is written, the relative folder and file name that make up its path, and a
 * registry value name. The class has no access modifier, so it is internal and only this assembly
 * reads them.
 */
namespace SystemSupportBL
{
    /// <summary>
    /// System support const values
    /// </summary>
    class Constants
    {
        // System support
        public const string SYSTEM_TNFORMATION = "Systeminformation";
        public const string HARDWARE_CONFIGURATION = "Hardwareconfiguration";
        public const string PRODUCTINFORMATION = "Productinformation";
        public const string VC_INFORMATION = "MiteVel";

        // System child tag
        public const string CPU = "CPU";
        public const string CPU_CLOCK_FREQUENCY = "CPUclockfrequency";
        public const string SYSTEM_MEMORY = "Systemmemory";
        public const string CACHE_MEMORY = "Cachememory";
        public const string MANU_FACTURER = "Manufacturer";
        public const string MODEL_NAME = "Modelname";
        public const string VERSION_VC = "MiteVelversion";
        public const string SERVICE_TAG_NUMBER = "ServiceTagnumber";
        public const string SERIAL_NUMBER = "Serialnumber";
        public const string BIOS_VERSION = "BIOSversion";
        public const string OS_VERSION = "OSversion";
        public const string ME_VERSION = "MEversion";
        public const string SYSTEM_TYPE = "Systemtype";

        // Path
        public const string SYSTEM_INFO_XML = @"\SystemInformation.xml";
        /// <summary>
        /// Appended to the program data path. SYSTEM_INFO_XML, which starts with a backslash, is
        /// then added to this to give the file path.
        /// </summary>
        public const string VC_INFORMATION_PATH = "Localsite\\SystemInfo";

        // Support "Check for update now" of Diagnose
        public const string REG_KEY_LASTVAUCHECK = "LastCheckSystemInfo";

        public const string VC_LOCALSITE_PATH = "Localsite";
    }
}
