/*
 * Instance methods that forward to the static LocalizationSupport path and region helpers, passing
 * arguments and results through unchanged.
 */
using WelbeLio.Localization;

namespace Solution.ServiceCore.Helpers
{
    public partial class TestableLocalizationSupport
    {
        public string GetLangPath()
        {
            return LocalizationSupport.GetLangPath();
        }

        public string GetRegionFolder()
        {
            return LocalizationSupport.GetRegionFolder();
        }

        public string GetRegionName(RegionEnum region)
        {
            return LocalizationSupport.GetRegionName(region);
        }
    }
}
