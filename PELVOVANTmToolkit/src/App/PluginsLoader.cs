using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    /// <summary>
    /// Reads the plug-in list from Plugins.xml in the exe folder: each Plugin element's Path
    /// attribute is an assembly path relative to that folder. A missing or unreadable file gives
    /// an empty list.
    /// </summary>
    public class PluginsLoader
    {
        private const string PLUGINS_FILE = "Plugins.xml";

        private readonly List<PluginDefinition> _plugins = new List<PluginDefinition>();

        public List<PluginDefinition> Plugins
        {
            get { return _plugins; }
        }

        public void PopulatePlugins()
        {
            _plugins.Clear();
            string baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            string pluginsFile = Path.Combine(baseFolder, PLUGINS_FILE);
            if (!File.Exists(pluginsFile))
                return;

            try
            {
                foreach (XElement plugin in XDocument.Load(pluginsFile).Descendants("Plugin"))
                {
                    string path = (string)plugin.Attribute("Path");
                    if (!string.IsNullOrEmpty(path))
                    {
                        _plugins.Add(new PluginDefinition(Path.GetFullPath(Path.Combine(baseFolder, path))));
                    }
                }
            }
            catch
            {
                _plugins.Clear();
            }
        }
    }
}
