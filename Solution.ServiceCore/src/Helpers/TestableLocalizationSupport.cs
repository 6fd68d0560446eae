using WelbeLio.Localization;

namespace Solution.ServiceCore.Helpers
{
    public partial class TestableLocalizationSupport : ILocalizationSupport
    {
        private static ILocalizationSupport _localizationSupport;

        public static ILocalizationSupport LocalizationSupport
        {
            get
            {
                // If there is a unit test version, use that...
                // If not - go to the normal localization helper...
                return _localizationSupport ?? (new LocalizationSupport());
            }
            set => _localizationSupport = value;
        }

        /// <summary>
        ///     Gets the current region value
        /// </summary>
        /// <returns>The current region name</returns>
        public string GetCurrentRegion()
        {
            // Instance calls always forward to the static property, so an override set by a test
            // applies to every instance.
            return LocalizationSupport.GetCurrentRegion();
        }

        /// <summary>
        ///     Gets the current culture name
        /// </summary>
        /// <returns>The current culture name</returns>
        public string GetCurrentCultureName()
        {
            return LocalizationSupport.GetCurrentCultureName();
        }
    }
}
