
namespace WelbeLio.Localization
{
    /// <summary>
    /// Resolves the region, culture and language-specific folders; GetLangPath results are joined
    /// with a leading backslash, so they must not end in one.
    /// </summary>
    public interface ILocalizationSupport
    {
        /// <summary>
        /// Gets the current region.
        /// </summary>
        /// <returns>Current region</returns>
        string GetCurrentRegion();

        /// <summary>
        /// Gets the name of the current culture.
        /// </summary>
        /// <returns>Current culture name</returns>
        string GetCurrentCultureName();

        /// <summary>
        /// Get the LangRegion path
        /// </summary>
        /// <returns></returns>
        string GetLangPath();

        /// <summary>
        /// Get the Region folder name
        /// </summary>
        /// <returns></returns>
        string GetRegionFolder();

        /// <summary>
        /// Get the name of a region as GetCurrentRegion returns it
        /// </summary>
        /// <param name="region">Region</param>
        /// <returns>Region name</returns>
        string GetRegionName(RegionEnum region);
    }
}
