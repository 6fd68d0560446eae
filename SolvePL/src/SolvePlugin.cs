using System;
using System.ComponentModel.Composition;
using System.Windows;
using SolvePL.View;
using System.Windows.Threading;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.PubSub;
using WelbeLio.Plugins;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.App;

namespace SolvePL
{
    /// <summary>
    /// Shared, so one instance holds the subscriptions for the whole application.
    /// </summary>
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class SolvePlugin : IModuleInit
    {
        #region Private Fields

        /// <summary>
        /// Used to look up Network extensions under the Solve section when a network diagnostics
        /// request arrives.
        /// </summary>
        [Import]
        private IPluginExtensionManager _extensionManager;
        /// <summary>
        /// Lazy, so the fallback network list plugin is created only if no Network extension
        /// exists.
        /// </summary>
        [Import("NetworkListView")]
        private Lazy<IPlugin, IPluginMetadata> _tsNetworkandWirelessPlugin;

        #endregion

        #region Public Fields

        public readonly string PluginName = "Solve";

        #endregion

        /// <summary>
        /// Decoupled initialization for the MEF plugin.  Subscribe to the event aggregator
        /// """REQUIRED""" for the application to facilitate inter-plugin communication.
        /// </summary>
        public void Initialize()
        {
            // Mark as initialized for optional use later
            IsInitialized = true;

            // Register a routine for inter-plugin communication
            // The event aggregator service runs on the UI thread by default
            WelbeLio.App.CrossModuleCommunication<CommandLineParametersXME>.Subscribe(
                ParseCommandLine, DispatchThread.UIThread);

            // ShowPlugin takes object and casts, so payloads that are not SolveXME are ignored.
            WelbeLio.App.CrossModuleCommunication<SolveXME>.Subscribe(
                 ShowPlugin, DispatchThread.UIThread);
        }

        /// <summary>
        /// Configure the app for localization.  Typically called once as early as possible.
        /// </summary>
        public void ConfigureLocalization()
        {
            // Obsolete - Nothing to do, TK does the work!
        }

        /// <summary>
        /// Flag to indicate plugin initialization state for optional use.  Set in InitializePlugin method.
        /// </summary>
        public bool IsInitialized
        {
            get;
            set;
        }

        #region Private Methods

        /// <summary>
        /// Action for parsing the command line parameters.  
        /// Invoked by the publisher or event aggregator upon completion of parsing.
        /// </summary>
        /// <param name="xme"></param>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Every argument is checked in turn, so one message can both show the troubleshooter
            // and request network help.
            foreach (string arg in xme.CommandLineParameters)
            {
                // Matching ignores case, so "-TroubleShooter" is handled the same as
                // "-troubleshooter".
                switch (arg.ToLowerInvariant())
                {
                    case "-troubleshooter":
                        ShowPage<SolvePL.View.SolveView>();
                        break;
                    // Forwarded as a SolveXME so that ShowPlugin handles it through the same
                    // subscription.
                    case "-nointernethelp":
                        WelbeLio.App.CrossModuleCommunication<SolveXME>.Publish(
                            new SolveXME { EventTarget = "NetworkDiagnostics" });
                        break;
                }
            }
        }

        /// <summary>
        /// Resolves T from the application service on each call and navigates to its view.
        /// </summary>
        private void ShowPage<T>() where T : IPlugin
        {
            AppCore.ApplicationService.GetInstanceOf<T>().NavigateToView();
        }

        /// <summary>
        /// When extensions exist, only one named NetworkDiagnostics is opened; if none has that
        /// name nothing happens and the fallback is not used.
        /// </summary>
        private void ShowPlugin(object o)
        {
            SolveXME xme = o as SolveXME;
            // EventTarget must be non-null here, or Equals throws.
            if ((xme != null) && (xme.EventTarget.Equals("NetworkDiagnostics")))
            {
                var extensions = _extensionManager.GetExtensions("Solve", "Network");
                if (extensions.Length > 0)
                {
                    foreach (var plugin in extensions)
                    {
                        if (plugin.Metadata.PluginName.Equals("NetworkDiagnostics"))
                        {
                            plugin.Value.NavigateToContent();
                            break;
                        }
                    }
                }
                else
                {
                    // Used only when no Network extension is registered at all.
                    _tsNetworkandWirelessPlugin.Value.NavigateToView();
                }
            }
        }

        #endregion
    }
}
