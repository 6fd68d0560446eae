using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace GalveVik
{
    /// <summary>
    /// Reads the KT plug-in list from KTPlugins.xml in the exe folder (Plugin elements whose Path
    /// is relative to that folder) and keeps, per plug-in key, whether its aggregation has
    /// finished.
    /// </summary>
    public class KTPluginsLoader
    {
        private const string PLUGINS_FILE = "KTPlugins.xml";

        private static readonly Dictionary<string, bool> _pluginsExecuteState = new Dictionary<string, bool>();

        private readonly List<string> _plugins = new List<string>();

        public List<string> Plugins
        {
            get { return _plugins; }
        }

        /// <summary>
        /// Plug-in key (the name IsSupport hands back) to true once its aggregation has finished.
        /// </summary>
        public static Dictionary<string, bool> PluginsExecuteState
        {
            get { return _pluginsExecuteState; }
        }

        public static void SetPluginsExecuteState(string pluginName, bool executed)
        {
            lock (_pluginsExecuteState)
            {
                _pluginsExecuteState[pluginName] = executed;
            }
        }

        /// <summary>
        /// A missing or unreadable list gives no plug-ins.
        /// </summary>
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
                        _plugins.Add(Path.GetFullPath(Path.Combine(baseFolder, path)));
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
