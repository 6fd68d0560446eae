/*
 * Composes LocalizationService through MEF from its own assembly and checks how lookups are
 * answered. A missing key comes back as the key in square brackets. Plug-in resources are tried
 * before host resources, and setting LocalizationScope to Host reverses that order.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Resources;
using WelbeLio.Localization;
using Xunit;

namespace WelbeLio.Core.Tests
{
    public class LocalizationServiceTests
    {
        private static ILocalizationService Compose()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(LocalizationService).Assembly));
            return container.GetExportedValue<ILocalizationService>();
        }

        /// <summary>
        /// Writes a .resources file with one entry and returns a manager that reads that file from
        /// disk. The writer is disposed first, so the file is complete before the manager opens it.
        /// </summary>
        private static ResourceManager WriteResources(string folder, string baseName, string key, string value)
        {
            Directory.CreateDirectory(folder);
            using (var writer = new ResourceWriter(Path.Combine(folder, baseName + ".resources")))
                writer.AddResource(key, value);
            return ResourceManager.CreateFileBasedResourceManager(baseName, folder, null);
        }

        [Fact]
        public void KeyOfAPluginWithoutResourcesAnswersTheBracketedKeyThatViewModelsFormat()
        {
            var service = Compose();

            // As ProblemAndSolutionViewModel formats its header for a plug-in that embeds no resources.
            var temp = (string)service.GetLocalizedResource("Terra", "17.00_SubTitle_1a");

            // The bracketed key holds no format placeholders, so formatting it with an argument
            // leaves it unchanged.
            Assert.Equal("[17.00_SubTitle_1a]", String.Format(temp, "0"));
            Assert.Equal("[17.00_SubTitle_1a]", service.GetLocalizedResource<string>(null, "17.00_SubTitle_1a"));
        }

        [Fact]
        public void ScopeDecidesWhetherThePluginOrTheHostAnswersFirst()
        {
            // A fresh folder for each run keeps repeated runs from sharing resource files.
            var folder = Path.Combine(Path.GetTempPath(), "LocalizationServiceTests" + Guid.NewGuid().ToString("N"));
            try
            {
                var service = Compose();
                // A null plug-in name installs the host resources, and a lookup with an empty name
                // is answered from them.
                service.AssignResourcesForPlugin(null, WriteResources(folder, "Host", "Title", "host title"));
                service.AssignResourcesForPlugin("Terra", WriteResources(folder, "Terra", "Title", "plugin title"));

                Assert.Equal("plugin title", service.GetLocalizedResource("Terra", "Title"));
                Assert.Equal("host title", service.GetLocalizedResource("", "Title"));
                Assert.Equal("[Missing]", service.GetLocalizedResource("Terra", "Missing"));

                service.LocalizationScope = LocalizationScope.Host;
                Assert.Equal("host title", service.GetLocalizedResource("Terra", "Title"));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
