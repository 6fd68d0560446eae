/*
 * Sets up the app's plugin host: the shell is a JalroVan_Form, and plugin initialization loads
 * every listed plugin file that exists and passes a digital-signature check into the shared
 * catalog. It then picks a run parameter from the command line and publishes two PluginLoadXME
 * events, the second of which carries that parameter and both flags set, which is the one the form
 * acts on.
 */
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Windows.Forms;
using GalveVik;
using PELVOVANTmToolkit.App;
using PELVOVANTmToolkit.PubSub;

namespace JalroVan
{
    internal class JalroVanBootstrapper : BaseBootstrapper
    {        
        /// <summary>
        /// Raw arguments from Main; stays null when the parameterless constructor is used, which
        /// GetParameter tolerates.
        /// </summary>
        private string[] _commandLineArguments;
        /// <summary>
        /// Stays empty when no argument qualifies, so the second event then targets an empty
        /// string.
        /// </summary>
        private string _parameter = string.Empty;
        public JalroVanBootstrapper() : base() { }

        public JalroVanBootstrapper(string[] commandLineArguments) : base()
        {
            _commandLineArguments = commandLineArguments;
        }

        protected override void ConfigureHost()
        {
        }

        protected override Form CreateShell()
        {
            return new JalroVan_Form();
        }

        protected override void PluginInitialization(AggregateCatalog aggregateCatalog)
        {            
            // Plugins is only read after PopulatePlugins has filled it.
            KTPluginsLoader KTPluginsLoader = new KTPluginsLoader();
            KTPluginsLoader.PopulatePlugins();
            foreach (string pluginPath in KTPluginsLoader.Plugins)
            {
                // Missing or unsigned files are skipped silently rather than failing startup.
                if (IsAvailableAssembly(pluginPath))
                {
                    LoadPluginAspect(pluginPath, aggregateCatalog);
                }
            }
            // Must run before the second Publish, which reads _parameter.
            GetParameter();
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME() { EventTarget = "ModuleInitializer", LoadEvent = true });
            CrossModuleCommunication<PluginLoadXME>.Publish(new PluginLoadXME() { EventTarget = _parameter, LoadEvent = true, InitializedEvent = true });
            
        }

        /// <summary>
        /// Keeps the last argument that has no file extension; for args {"run.log", "3"} the result
        /// is "3", and for {"a.txt"} it stays empty.
        /// </summary>
        private void GetParameter()
        {
            if (_commandLineArguments != null &&
                _commandLineArguments.Length > 0)
            {
                foreach (string argument in _commandLineArguments)
                {
                    // Any exception from Path.HasExtension for an argument is swallowed and that
                    // argument is skipped.
                    try
                    {
                        if (!Path.HasExtension(argument))
                        {
                            _parameter = argument;
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returns false for a missing file or a failed signature check; true only when both pass.
        /// </summary>
        protected bool IsAvailableAssembly(string pluginPath)
        {
            if (!File.Exists(pluginPath)) return false;
            bool IsAvailable = true;
            if (!GarleTix.Utilities.ExtractHelper.VerifyDigitalSignature(pluginPath))
            {
                return false;
            }
            return IsAvailable;
        }
    }
}
