/*
 * Builds the list of plug-in definitions from the language folder's Features.xml. PopulatePlugins
 * clears the list first, so each call replaces the previous result. The folder comes from the
 * localization service resolved through AppCore. Each qualifying element becomes a
 * PluginDefinition whose relative BL and PL paths FullPath resolves against the exe folder. Any
 * failure is logged and leaves whatever entries were added before it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using WelbeLio.Localization;
using WelbeLio.Logger;

namespace WelbeLio.App
{
    /// <summary>
    /// Reads the plug-in list from Features.xml in the language folder
    /// (&lt;exe folder&gt;\&lt;GetLangPath()&gt;\Features.xml). Each enabled Plugin element with a BL
    /// or PL attribute becomes a PluginDefinition; the attributes hold assembly paths relative to
    /// the exe folder. Plugin elements without either attribute are feature switches, not
    /// plug-ins.
    /// </summary>
    public class FeaturesLoader
    {
        private const string FEATURES_FILE = "Features.xml";

        private readonly ILogger _logger;
        /// <summary>
        /// Filled by PopulatePlugins. Plugins returns this same instance, so a caller holding it
        /// sees later repopulations.
        /// </summary>
        private readonly List<PluginDefinition> _plugins = new List<PluginDefinition>();

        public FeaturesLoader(ILogger logger)
        {
            _logger = logger;
        }

        public List<PluginDefinition> Plugins
        {
            get { return _plugins; }
        }

        public void PopulatePlugins()
        {
            _plugins.Clear();

            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            // Set before the try so the failure message still has a path when resolving the
            // localization service throws first.
            string featuresFile = Path.Combine(baseFolder, FEATURES_FILE);
            try
            {
                ILocalizationSupport localizationSupport = AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
                featuresFile = Path.Combine(Path.Combine(baseFolder, localizationSupport.GetLangPath()), FEATURES_FILE);

                XDocument features = XDocument.Load(featuresFile);
                foreach (XElement plugin in features.Descendants("Plugin"))
                {
                    string name = (string)plugin.Attribute("Name");
                    string enabled = (string)plugin.Attribute("Enabled");
                    string bl = (string)plugin.Attribute("BL");
                    string pl = (string)plugin.Attribute("PL");

                    // A missing Enabled attribute counts as enabled. A value bool.Parse cannot
                    // read, such as "yes", throws and ends the whole read through the catch below.
                    if (string.IsNullOrEmpty(name) || (enabled != null && !bool.Parse(enabled)))
                        continue;

                    if (string.IsNullOrEmpty(bl) && string.IsNullOrEmpty(pl))
                        continue;

                    _plugins.Add(new PluginDefinition(name, FullPath(baseFolder, bl), FullPath(baseFolder, pl)));
                }
            }
            catch (Exception ex)
            {
                // With no logger, a failed read is silent and Plugins simply holds fewer entries.
                if (_logger != null)
                {
                    _logger.Log(string.Format("Failed to read plug-in list {0}: {1}", featuresFile, ex.Message), Category.Exception, Priority.High);
                }
            }
        }

        /// <summary>
        /// Returns an empty string for a missing attribute, keeping the empty-means-absent rule of
        /// PluginDefinition. Otherwise the path is normalized: base C:\App\ and Lang\..\Bin\X.dll
        /// give C:\App\Bin\X.dll.
        /// </summary>
        private static string FullPath(string baseFolder, string relativePath)
        {
            return string.IsNullOrEmpty(relativePath) ? string.Empty : Path.GetFullPath(Path.Combine(baseFolder, relativePath));
        }
    }
}
