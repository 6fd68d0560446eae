namespace AdvancedToolsPL
{
    class Constants
    {
        /// <summary>
        /// Passed to BaseHubViewModel as the hub name.
        /// </summary>
        public const string HubName = "ADVANCED_TOOLS";
        /// <summary>
        /// Matches the resource set name used for localized hub text.
        /// </summary>
        public const string PLUGIN_LOCALIZATION_NAME = "AdvancedTools";
        public const string UPGRADE_FLAG = "UpgradeFlag";
        /// <summary>
        /// registry sub key of VAIO Care
        /// </summary>
        public const string REGISTRY_SUB_KEY_MITEVEL = "SOFTWARE\\Sony Corporation\\VAIO Care";
    }
}
