/*
 * Checks how LocalizationSupport picks a region and culture from folders installed under
 * LangRegion in the base directory, laid out as a region folder holding culture folders. Each test
 * creates the folders, sets the thread UI culture and composes the export. Afterwards it restores
 * the culture and deletes the whole tree, so the next test starts without it.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Globalization;
using System.IO;
using System.Threading;
using WelbeLio.Localization;
using Xunit;

namespace WelbeLio.Core.Tests
{
    public class LocalizationSupportTests
    {
        private static readonly string LangRegion = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LangRegion");

        private static ILocalizationSupport InstallAndRun(string uiCulture, params string[] folders)
        {
            foreach (var folder in folders)
                Directory.CreateDirectory(Path.Combine(LangRegion, folder));
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(uiCulture);
            var container = new CompositionContainer(new AssemblyCatalog(typeof(LocalizationSupport).Assembly));
            return container.GetExportedValue<ILocalizationSupport>();
        }

        [Fact]
        public void RegionAndCultureComeFromTheInstalledFolderOfTheUserCulture()
        {
            var saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Two regions are installed, and de-DE exists only under EU, so EU is the expected
                // region.
                var support = InstallAndRun("de-DE", Path.Combine("US", "en-US"), Path.Combine("EU", "en-GB"), Path.Combine("EU", "de-DE"));

                Assert.Equal("EU", support.GetCurrentRegion());
                Assert.Equal("de-DE", support.GetCurrentCultureName());
                Assert.Equal(Path.Combine(LangRegion, "EU", "de-DE"), support.GetLangPath());
                Assert.Equal(Path.Combine("EU", "de-DE"), support.GetRegionFolder());
                // RegionEnum.EU must map to the same name that the current region reports, here
                // "EU".
                Assert.Equal(support.GetCurrentRegion(), support.GetRegionName(RegionEnum.EU));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
                Directory.Delete(LangRegion, true);
            }
        }

        [Fact]
        public void CultureWithoutFolderFallsBackToTheSameLanguageInTheInstalledRegion()
        {
            var saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // fr-CA has no folder. fr-FR under EU shares its language, so it is the expected
                // fallback rather than de-DE, which shares only the region.
                var support = InstallAndRun("fr-CA", Path.Combine("EU", "de-DE"), Path.Combine("EU", "fr-FR"));

                Assert.Equal(Path.Combine("EU", "fr-FR"), support.GetRegionFolder());
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
                Directory.Delete(LangRegion, true);
            }
        }
    }
}
