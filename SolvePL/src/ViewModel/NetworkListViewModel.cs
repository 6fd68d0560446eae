/*
 * Builds the data for the networking troubleshooter page. The constructor loads a localized Title
 * and Description, turns each plugin extension registered under "Solve"/"Network" into a
 * TroubleshooterExtensionItem, and may add one more item for VEC. It then fills Collection from
 * the solve service's "Network" entities. The extension items must already exist before that fill,
 * because it drops entities under a Networking path whenever any extension item is present.
 * Launching VEC takes an exclusive lock from the state manager, and the finish handler releases
 * it.
 */
using System;
using System.Linq;
using SolveAPI;
using SolveAPI.Entities;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.Localization;
using WelbeLio.BaseClasses;
using WelbeLio.StateManager;
using WelbeLio.Metrics;
using System.Windows;
using System.Collections.ObjectModel;

namespace SolvePL.ViewModel
{
    [Export]
    public class NetworkListViewModel : BaseViewModel
    {
        #region Private Fields

        /// <summary>
        /// Unlike the other fields this one is not imported; only the importing constructor sets
        /// it.
        /// </summary>
        private readonly IPluginExtensionManager _extensionManager;

        [Import]
        private ILocalizationService _localizationService;

        [Import(typeof(ISolve))]
        private ISolve _solve;

        [Import]
        private TroubleshootersBaseViewModel _troubleshootersBaseViewModel;

        private readonly ObservableCollection<TopicActionItem> _collection = new ObservableCollection<TopicActionItem>();
        private string _title;
        private string _description;
        private Visibility _networkExtensionsVisible;

        #endregion

        #region Public properties

        public ObservableCollection<TroubleshooterExtensionItem> NetworkingExtensionTopicItems { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// The calls below run in a fixed order. NetworkingExtensionTopicItems must exist before
        /// the extension and VEC items are added, and both kinds of item must be added before
        /// SetTroubleshooterCollection counts them.
        /// </summary>
        [ImportingConstructor]
        public NetworkListViewModel(ISolve solve, IPluginExtensionManager extensionManager, ILocalizationService localizationService, TroubleshootersBaseViewModel troubleshootersBaseViewModel)
        {
            // Set the optional solve class
            _solve = solve;

            _extensionManager = extensionManager;

            _localizationService = localizationService;
            _troubleshootersBaseViewModel = troubleshootersBaseViewModel;

            // Set the values in the view
            Title = (string)_localizationService.GetLocalizedResource("Solve", "07.00_Section_3");
            Description = (string)_localizationService.GetLocalizedResource("Solve", "07.00_Tooltip_3t");

            NetworkingExtensionTopicItems = new ObservableCollection<TroubleshooterExtensionItem>();

            // Find the Networking extensions and populate the Networking extension menu
            NewNetworkingExtension(_extensionManager.GetExtensions("Solve", "Network"));

            // Determine if there are any execution files to show
            NewNetworkingShowExecution();

            // Measure the collection
            SetTroubleshooterCollection("Network");

        }

        #endregion

        #region Public Properties

        public string FilterPluginTitle
        {
            get
            {
                return Title;
            }
        }

        public string FilterPluginDescription
        {
            get
            {
                return Description;
            }
        }

        public ObservableCollection<TopicActionItem> Collection
        {
            get
            {
                return _collection;
            }
        }

        public ObservableCollection<TopicActionItem> DTDCollection
        {
            get { return _troubleshootersBaseViewModel.DTDCollection; }
        }

        public ObservableCollection<TopicActionItem> ExternalSupportCollection
        {
            get { return _troubleshootersBaseViewModel.ExternalSupportCollection; }
        }

        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                OnPropertyChanged("Title");
            }
        }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                _description = value;
                OnPropertyChanged("Description");
            }
        }

        public Visibility NetworkExtensionsVisible
        {
            get
            {
                return _networkExtensionsVisible;
            }
            set
            {
                _networkExtensionsVisible = value;
                OnPropertyChanged("NetworkExtensionsVisible");
            }
        }

        #endregion

        #region Private Methods

        private void NewNetworkingExtension(Lazy<WelbeLio.Plugins.IPluginExtension, WelbeLio.Plugins.IPluginExtensionMetadata>[] extensions)
        {
            NetworkingExtensionTopicItems.Clear();
            // Visibility follows the extension count only: zero extensions give Collapsed and two
            // give Visible. The VEC item added later does not change this value.
            NetworkExtensionsVisible = extensions.Count() > 0 ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

            foreach (var extension in extensions)
            {
                TroubleshooterExtensionItem networkingTopic = new TroubleshooterExtensionItem();
                // The extension's own PluginName selects the resource section, and its metadata
                // keys name the title and description strings.
                networkingTopic.Topic = _localizationService.GetLocalizedResource<string>(extension.Metadata.PluginName, extension.Metadata.TitleKey);
                networkingTopic.Description = _localizationService.GetLocalizedResource<string>(extension.Metadata.PluginName, extension.Metadata.DescriptionKey);
                // Each command navigates to that extension's content, and the Exclusive lock type
                // is passed to DelegateCommand along with it.
                networkingTopic.ExecuteTopic = new WelbeLio.BaseClasses.DelegateCommand(() => extension.Value.NavigateToContent(), WelbeLio.StateManager.LockType.Exclusive);
                NetworkingExtensionTopicItems.Add(networkingTopic);
            }
        }

        /// <summary>
        /// Adds a single item when the solve service reports VEC installed and the localization
        /// service can be found; otherwise nothing changes. The same resource key is used for both
        /// Topic and Description.
        /// </summary>
        private void NewNetworkingShowExecution()
        {
            if (_solve.IsVECInstalled())
            {
                ILocalizationService localizerService = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
                if (localizerService != null)
                {
                    // VAIO Easy Connect has been installed.
                    TroubleshooterExtensionItem networkingTopic = new TroubleshooterExtensionItem();
                    networkingTopic.Topic = (string)localizerService.GetLocalizedResource("", "07.00QuickLink_7c");
                    networkingTopic.Description = (string)localizerService.GetLocalizedResource("", "07.00QuickLink_7c");
                    networkingTopic.ExecuteTopic = new WelbeLio.BaseClasses.DelegateCommand(() => LaunchVEC(), WelbeLio.StateManager.LockType.Exclusive);
                    NetworkingExtensionTopicItems.Add(networkingTopic);
                }
            }
        }

        /// <summary>
        /// Installation is checked again when the command runs. If VEC is missing, a localized
        /// message is shown and the method returns with no launch and no metrics entry.
        /// </summary>
        private void LaunchVEC()
        {
            // BL is not thread safe.  VEC is hidden
            // Check to see if app is installed first - SingleExe might not include this.
            if (!_solve.IsVECInstalled())
            {
                string txt = _localizationService.GetLocalizedResource<string>(null, "05.00_Message_12");
                string cap = _localizationService.GetLocalizedResource<string>(null, "02.00_Logo_A");
                MessageBox.Show(txt, cap);
                return;
            }

            // The finish handler is attached only when the exclusive lock is granted, and it is
            // attached before LaunchVEC so a finish event raised during the launch is not missed.
            // The metrics entry below is logged whether or not the lock was granted.
            if (AppCore.StateManager.RequestLock(this, LockType.Exclusive))
            {
                _solve.VECFinishEvent += _ISolveBL_VECFinishEvent;
                _solve.LaunchVEC();
            }

            // XDLCK Event Log
            MetricsController.LogItem("NetworkDiag", "VAIOEasyConnect", "Click");
        }

        /// <summary>
        /// Does nothing unless an exclusive lock is held. When one is held, it releases the lock
        /// and detaches itself, so a later launch attaches a single fresh handler.
        /// </summary>
        private void _ISolveBL_VECFinishEvent()
        {
            if (AppCore.StateManager.IsLocked(LockType.Exclusive))
            {
                // Free up the troubleshooter for interaction
                AppCore.StateManager.ReleaseLock(LockType.Exclusive);

                // Unregister, its not needed anymore
                _solve.VECFinishEvent -= _ISolveBL_VECFinishEvent;
            }
        }

        /// <summary>
        /// Clears and refills Collection from the named category. The count covers both extension
        /// items and the VEC item, so either one is enough to hide entities whose Action contains
        /// \Networking\. For example, with one extension an entity whose Action holds
        /// "\Networking\" is left out, while with no items it is added. A TopicActionItem is still
        /// requested for skipped entities.
        /// </summary>
        private void SetTroubleshooterCollection(string troubleshooterCategoryName)
        {
            _collection.Clear();

            // Networking extensions are obtained using a different mechanism
            bool isNetworkingExtensionExists = (NetworkingExtensionTopicItems.Count() > 0);

            var entities = _solve.GetEntitiesForCategory(new TroubleshooterCategory(troubleshooterCategoryName));
            foreach (TroubleshooterEntity e in entities)
            {
                TopicActionItem t = AppCore.ApplicationService.GetInstanceOf<TopicActionItem>();
                t.TroubleshooterEntity = e;
                t.ViewModel = _troubleshootersBaseViewModel;

                // Exclude the networking troubleshooters if Networking extension exists
                if (isNetworkingExtensionExists && e.Action.Contains("\\Networking\\") == true)
                {
                    // Skip adding to the collection
                }
                else
                {
                    // Add it to the collection
                    _collection.Add(t);
                }
            }
        }
        #endregion
    }
}
