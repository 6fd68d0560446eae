/*
 * Holds shared constants: XML node and attribute names for RSOC records and for a settings
 * profile, a settings file path with a class identifier, collection timing values, and registry
 * key fragments and value names. The SOFTWARE and Wow6432Node fragments are separate pieces ending
 * in a backslash, so they are combined by plain concatenation.
 */
namespace BatteryCheckBL
{    
    /// <summary>
    /// BatteryConstants.
    /// </summary>
    public   class BattConstants
    {
        /// <summary>
        /// ROOTNODE.
        /// </summary>
        public const string ROOTNODE = "RootNode";

        /// <summary>
        /// RSOC.
        /// </summary>
        public const string RSOCNODE = "RSOC";

        /// <summary>
        /// INTERNALBATTNODE.
        /// </summary>
        public const string INTERNALBATTNODE = "RsocInternal";

        /// <summary>
        /// EXTERNALVATTNODE.
        /// </summary>
        public const string EXTERNALVATTNODE = "RsocExternal";

        /// <summary>
        /// RSOCRECORDNODE.
        /// </summary>
        public const string RSOCRECORDNODE = "RsocInfo";

        /// <summary>
        /// VCC Setting file
        /// </summary>
        public const string VCCSettingFilePath = "C:\\ProgramData\\Sony Corporation\\PELVOVAN Control Center\\CurrentSettingProfileData.xml";

        /// <summary>
        /// Identifier in hyphenated form without braces, kept as a plain string.
        /// </summary>
        public const string VCCSettingClassID = "F6C9FEA9-EAEB-492e-B2D0-6FB840C97866";

        public const string AttributeName = "ClassID";

        public const string SecondInnerNodeAttributeName = "SettingID";

        public const string SecondInnerNodeAttributeValue = "1";

        public const string FirstInnerNodeName = "SettingData";

        /// <summary>
        /// A node name that, together with COLLECTINTERVAL as the default, fits
        /// CollectionLogic.GetIntervalTime, which reads the value attribute of a child of the
        /// configuration root with that name.
        /// </summary>
        public const string COLLECTINTERVALNODENAME = "RSOCCollectTimeInterval";


        public const int COLLECTINTERVAL = 600000; //600000 = 10*60*1000(10min) 

        /// <summary>
        /// One hour in milliseconds (60*60*1000), the same scale COLLECTINTERVAL uses.
        /// </summary>
        public const int SECONDOFONEHOUR = 3600000;
        
    }
    
    /// <summary>
    /// VCC registory path for battery check.
    /// </summary>
    public class VCRegistryPath
    {
        /// <summary>
        /// REGISTRY_SOFTWARE
        /// </summary>
        public const string REGISTRY_SOFTWARE = @"SOFTWARE\";

        /// <summary>
        /// REGISTRY_WOW6432NODE
        /// </summary>
        public const string REGISTRY_WOW6432NODE = @"Wow6432Node\";

        #region VC Control Center
        /// <summary>
        /// REGISTRY_PELVOVAN_CONTROL_CENTER
        /// </summary>
        public const string REGISTRY_PELVOVAN_CONTROL_CENTER = @"Sony Corporation\PELVOVAN Control Center\";

        /// <summary>
        /// REGISTRY_VCC_NSTALLED_VALUE.
        /// </summary>
        public const string REGISTRY_VCC_NSTALLED_VALUE = "INSTALLEDPATH";
        #endregion

        #region VE Connect
        /// <summary>
        /// REGISTRY_PELVOVAN_EASY_CONNECT.
        /// </summary>
        public const string REGISTRY_PELVOVAN_EASY_CONNECT = @"Sony Corporation\PELVOVAN Easy Connect\";

        /// <summary>
        /// REGISTRY_VEC_NSTALLED_VALUE.
        /// </summary>
        public const string REGISTRY_VEC_NSTALLED_VALUE = "InstallPath";
        #endregion

        /// <summary>
        /// REGISTRYVALUE_LASTADVISORSCHECK.
        /// </summary>
        public const string REGISTRYVALUE_LASTADVISORSCHECK = "LastCheckForSonyAdvisorsUpdate";

    }
}
