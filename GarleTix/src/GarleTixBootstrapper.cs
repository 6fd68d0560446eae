/*
 * Starts the app: it marks the host process, supplies the hidden form as the shell, and loads
 * plugins into the catalog. A plugin is loaded only when its file exists and its digital signature
 * verifies. After loading, two PluginLoadXME messages are published in a fixed order: one aimed at
 * the module initializer, then one that also carries the initialized flag.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Windows.Forms;
using VAIOTmToolkit.App;
using VAIOTmToolkit.PubSub;
using VAIOTmToolkit.Utility;
using GarleTix.Utilities;

using System.IO;

namespace GarleTix
{
	internal class GarleTixBootstrapper : BaseBootstrapper
	{
		public GarleTixBootstrapper()
		{
		}
		protected override void ConfigureHost()
		{
			AppCore.HostProcess = VDHostProcess.GarleTix;
		}
		protected override Form CreateShell()
		{
			return new GarleTix_Form();
		}
		protected override void PluginInitialization(AggregateCatalog aggregateCatalog)
		{
            DateTime corePastTime = DateTime.Now;

            PluginsLoader loader = new PluginsLoader();
            loader.PopulatePlugins();

            // A plugin whose path is missing or whose signature fails is skipped without any
            // message, so it never reaches the aggregate catalog.
            foreach (PluginDefinition pluginDefinition in loader.Plugins)
            {
                if (IsAvailableAssembly(pluginDefinition.PluginName))
                {
                    LoadPluginAspect(pluginDefinition.PluginName, aggregateCatalog);
                }
            }

			PluginLoadXME modulesInitializer = new PluginLoadXME
			{
				EventTarget = "ModuleInitializer",
				LoadEvent = true 
			};

			CrossModuleCommunication<PluginLoadXME>.Publish(modulesInitializer);

			// This is published after the ModuleInitializer message and adds InitializedEvent, so
			// subscribers can tell the later stage apart from the first.
			PluginLoadXME modulesInitialized = new PluginLoadXME {
				LoadEvent = true,
				InitializedEvent = true
			};

			CrossModuleCommunication<PluginLoadXME>.Publish(modulesInitialized);
        }

        /// <summary>
        /// 讀取plugin目錄下是否有路徑存在 有再讀取路徑下的XXXX.dll
        /// 並驗證簽章
        /// </summary>
        protected Boolean IsAvailableAssembly(string pluginPath)
        {
            // A missing file returns false before any signature check; verifySign never changes
            // from true, so the method returns true only when both checks pass.
            if (!File.Exists(pluginPath))
            {
                return false;
            }
            Boolean verifySign = true;
            if (!ExtractHelper.VerifyDigitalSignature(pluginPath))
            {
                return false;
            }
            
            return verifySign;
        }
	}
}
