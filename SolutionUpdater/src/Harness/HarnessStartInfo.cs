/*
 * Carries the settings that MiteVelPluginHarness.Run reads: the plugins to load, the folder tree
 * searched for them, and whether modules are initialized.
 */
using System.Collections.Generic;

namespace Solution.Updater.Harness
{
    public class HarnessStartInfo
    {
        public HarnessStartInfo()
        {
            Plugins = new List<SimplePluginDefinition>();
        }

        public List<SimplePluginDefinition> Plugins { get; private set; }

        public string LogName { get; set; }

        public string RootPluginFolder { get; set; }

        public bool InitializePlugins { get; set; }
    }
}
