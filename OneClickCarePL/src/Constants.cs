/*
 * Plugin-wide string constants; PLUGIN_NAME_PL, for example, is the resource group the fix-issue
 * converter passes to the localization service when it looks up link text.
 */
namespace OneClickCarePL
{
    internal class Constants
    {
        #region Constants
        public const string PLUGIN_NAME_PL = "OneClickCarePL";
        public const string PLUGIN_NAME_BL = "OneClickCare";
        public const string ANTIMALWARE = "AntiMalware";
        public const string RerunOCCSecurity = "RerunOCCSecurity";
        public const string ContactAndSupportArg = "contactandsupport";
        public const string BATTERY = "BatteryCareFunction";
        #endregion
    }
}
