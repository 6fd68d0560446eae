using System.Collections.Generic;

namespace GalveVik.Utilities
{
    /// <summary>
    /// The aggregation threads the plug-ins registered, by plug-in key; a key registered again
    /// replaces the earlier thread.
    /// </summary>
    public static class PluginThreadWatcher
    {
        private static readonly Dictionary<string, PluginThreadEntity> _pluginThreadDic = new Dictionary<string, PluginThreadEntity>();

        public static void SetPluginThreadDic(string pluginName, PluginThreadEntity entity)
        {
            lock (_pluginThreadDic)
            {
                _pluginThreadDic[pluginName] = entity;
            }
        }

        internal static List<KeyValuePair<string, PluginThreadEntity>> GetPluginThreads()
        {
            lock (_pluginThreadDic)
            {
                return new List<KeyValuePair<string, PluginThreadEntity>>(_pluginThreadDic);
            }
        }
    }
}
