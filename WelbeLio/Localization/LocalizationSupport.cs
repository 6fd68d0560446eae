/*
 * Every public getter calls Resolve anew, and Resolve scans the LangRegion tree through
 * GetInstalledRegions and reads the calling thread's UI culture. Nothing is cached, so results
 * follow folder changes and culture changes made through LocalizationService.SetUICulture.
 * GetLangPath gives the full folder path, and GetRegionFolder gives the same path relative to the
 * tree's root.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Globalization;
using System.IO;
using System.Linq;

namespace WelbeLio.Localization
{
    /// <summary>
    /// Region and culture from the installed LangRegion tree next to the executable
    /// (LangRegion\&lt;region&gt;\&lt;culture&gt;) and the user's UI culture. The region is the first
    /// installed region that has a folder for the UI culture, else the first installed region; the
    /// culture is that folder, else one of the same language, else en-US, else the region's first
    /// culture. Without a LangRegion tree the result is US and en-US.
    /// </summary>
    [Export(typeof(ILocalizationSupport))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LocalizationSupport : ILocalizationSupport
    {
        /// <summary>
        /// These culture names are lowercase; this class compares folder names ignoring case.
        /// </summary>
        public const string LOCALE_ENGLISH = "en-us";
        public const string LOCALE_JAPANESE = "ja-jp";
        public const string LOCALE_CHINESE_SIMPLIFIED = "zh-cn";
        public const string LOCALE_CHINESE_TRADITIONAL = "zh-tw";
        public const string LOCALE_KOREAN = "ko-kr";
        public const string LOCALE_THAI = "th-th";

        private const string LANG_REGION_FOLDER = "LangRegion";
        /// <summary>
        /// Also the last fallback when the chosen region folder has no culture subfolders.
        /// </summary>
        private const string DEFAULT_CULTURE = "en-US";
        private const RegionEnum DEFAULT_REGION = RegionEnum.US;

        public string GetCurrentRegion()
        {
            string region;
            string culture;
            Resolve(out region, out culture);
            return region;
        }

        public string GetCurrentCultureName()
        {
            string region;
            string culture;
            Resolve(out region, out culture);
            return culture;
        }

        public string GetLangPath()
        {
            string region;
            string culture;
            Resolve(out region, out culture);
            // Example: with the program in C:\App, region JP and culture ja-JP, this gives
            // C:\App\LangRegion\JP\ja-JP. With no tree it gives ...\LangRegion\US\en-US even
            // though that folder does not exist.
            return Path.Combine(LangRegionRoot, region, culture);
        }

        public string GetRegionFolder()
        {
            string region;
            string culture;
            Resolve(out region, out culture);
            return Path.Combine(region, culture);
        }

        public string GetRegionName(RegionEnum region)
        {
            // The enum name equals the region's folder name under LangRegion.
            return region.ToString();
        }

        internal static string LangRegionRoot
        {
            // Built on the AppDomain base directory, not the working directory, so it does not
            // move when Environment.CurrentDirectory changes.
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LANG_REGION_FOLDER); }
        }

        /// <summary>
        /// Installed region folders in RegionEnum order, each with its culture folders.
        /// </summary>
        internal static List<KeyValuePair<RegionEnum, string[]>> GetInstalledRegions()
        {
            var result = new List<KeyValuePair<RegionEnum, string[]>>();
            // No tree gives an empty list, which Resolve turns into US and en-US and
            // GetAllLocalizedResource turns into no cultures.
            if (!Directory.Exists(LangRegionRoot))
                return result;

            // Walking the enum values instead of the folders fixes the order US, EU, JP, CN, AP,
            // and folders with other names are ignored.
            foreach (RegionEnum region in Enum.GetValues(typeof(RegionEnum)))
            {
                // Names are matched ignoring case, so a folder named "us" counts as US.
                var regionFolder = Directory.GetDirectories(LangRegionRoot)
                    .FirstOrDefault(d => string.Equals(Path.GetFileName(d), region.ToString(), StringComparison.OrdinalIgnoreCase));
                if (regionFolder == null)
                    continue;

                // Culture folder names are sorted ignoring case, and the first of them is
                // Resolve's last choice before DEFAULT_CULTURE.
                var cultures = Directory.GetDirectories(regionFolder)
                    .Select(Path.GetFileName)
                    .OrderBy(c => c, StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                result.Add(new KeyValuePair<RegionEnum, string[]>(region, cultures));
            }

            return result;
        }

        private static void Resolve(out string region, out string culture)
        {
            var uiCulture = CultureInfo.CurrentUICulture;
            var regions = GetInstalledRegions();

            if (regions.Count == 0)
            {
                region = DEFAULT_REGION.ToString();
                culture = DEFAULT_CULTURE;
                return;
            }

            // Regions are searched in enum order, so if several hold the UI culture the earliest
            // one wins. A FirstOrDefault that finds nothing yields a default pair whose Value is
            // null, and the next check relies on that.
            var selected = regions.FirstOrDefault(r => r.Value.Any(c => string.Equals(c, uiCulture.Name, StringComparison.OrdinalIgnoreCase)));
            if (selected.Value == null)
                selected = regions[0];

            var cultures = selected.Value;
            region = selected.Key.ToString();
            // Example: UI culture fr-CA, with folders US\en-US, EU\de-DE and EU\fr-FR. No region
            // has fr-CA, so US is taken; US has neither fr-CA nor any fr-* folder, so the result
            // is en-US, because language matching stays within the chosen region.
            culture = cultures.FirstOrDefault(c => string.Equals(c, uiCulture.Name, StringComparison.OrdinalIgnoreCase))
                      ?? cultures.FirstOrDefault(c => string.Equals(c.Split('-')[0], uiCulture.TwoLetterISOLanguageName, StringComparison.OrdinalIgnoreCase))
                      ?? cultures.FirstOrDefault(c => string.Equals(c, DEFAULT_CULTURE, StringComparison.OrdinalIgnoreCase))
                      ?? cultures.FirstOrDefault()
                      ?? DEFAULT_CULTURE;
        }
    }
}
