/*
 * Drives the troubleshooting hub page. It builds a list of section tiles, shows or hides each
 * section and extra link through bindable Visibility properties, and sends a chosen tile to its
 * list view. The constructor subscribes UpdateVisibility to TSEvent messages and then starts a
 * background thread running DoTroubleShooterWork. That thread queries the back end and publishes
 * one TSEvent per feature and per recognised category, and UpdateVisibility maps each event's
 * target onto one property. Section flags therefore start Collapsed and turn Visible only as
 * events arrive. ExecuteSolution and ExecuteSolutionPort switch on a tile's StorageNum and call a
 * NavigateTo method, which logs a metric, sets the view's parent from GetParent and hands the view
 * to the navigation manager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using SolveAPI;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Metrics;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.Utilities;
using WelbeLio.StateManager;
using SolvePL.Model;
using SolvePL.View;
using WelbeLio.UserAccessControl;
using TroubleshootersCategories = SolveAPI.Entities.TroubleshootersCategories;
using WelbeLio.AuditMode;


namespace SolvePL.ViewModel
{
    /// <summary>
    /// Exported to MEF and built through the importing constructor, which receives the back end and
    /// the config manager and passes SOLVE_HUB to the base constructor.
    /// </summary>
    [Export]
    public class SolveViewModel : BaseHubViewModel
    {
        #region Constants

        /// <summary>
        /// Tile identifiers stored in each StorageDecorator's StorageNum and matched in
        /// ExecuteSolution; every value must stay distinct, because the switch there can route only
        /// one section per value.
        /// </summary>
        private const string SYSTEM_NUM = "01";
        private const string PROGRAM_NUM = "02";
        private const string STORAGE_NUM = "03";
        private const string NETWORK_NUM = "04";
        private const string CONNECTED_NUM = "05";
        /// <summary>
        /// Used only for the sixth tile, which the constructor adds when the back end reports pen
        /// support.
        /// </summary>
        private const string TOUCH_NUM = "06";
        #endregion

        #region Private Variables

        /// <summary>
        /// Static so that the static DoTroubleShooterWork can read it from the worker thread. The
        /// constructor overwrites it with the instance it is given, so the most recently
        /// constructed view model decides which back end every worker call uses.
        /// </summary>
        [Import(typeof(ISolve))]
        private static ISolve _ISolveBL;
        /// <summary>
        /// When pen support is reported and this is still unset, the constructor resolves it from
        /// AppCore; the constructor then sets its IsSupportPen flag together with this class's own.
        /// </summary>
        [Import]
        private ListViewSupport _penSupport;     
        /// <summary>
        /// Each lazy list view is created the first time its NavigateTo method reads Value, and the
        /// same instance is reused on later navigations.
        /// </summary>
        [Import("NetworkListView")]
        private Lazy<IPlugin, IPluginMetadata> _networkListView;
        [Import]
        private Lazy<SystemListView> _systemListView;
        [Import]
        private Lazy<ProgramListView> _programListView;
        [Import]
        private Lazy<ExternalDeviceListView> _externalDeviceListView;
        [Import]
        private Lazy<StorageListView> _storageListView;
        [Import]
        private Lazy<TouchListView> _touchListView;
        /// <summary>
        /// Read only by ShowUACShield; the shield stays Collapsed while this import or its value is
        /// missing.
        /// </summary>
        [Import]
        private Lazy<UserAccessControl> _userAccessControl;
        /// <summary>
        /// May still be unset while the constructor runs, in which case the constructor resolves it
        /// from AppCore before building the tiles.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService;
        private ObservableCollection<FilterActionItem> _filterItems = new ObservableCollection<FilterActionItem>();
        private readonly List<TroubleshootersCategories.TroubleshooterCategoriesEnum> _availableTroubleshooters = new List<TroubleshootersCategories.TroubleshooterCategoriesEnum>();

        /// <summary>
        /// Ability to toggle between the 2 layout (Landscape & Portrait) without changing the xaml file itself...
        /// </summary>
        private Visibility _landscapeVisibility;

        private Visibility _portraitVisibility;
        private Visibility _externalDevicesVisible;
        private Visibility _storageAndMediaVisible;
        private Visibility _programAndApplicationsVisible;
        private Visibility _networkAndWirelessVisible;
        private Visibility _systemVisible;
        public ObservableCollection<StorageDecorator> _storages;
        private Visibility _isVccInstalled;
        private Visibility _isTuneupVisible;
        private Visibility _isPELVOVANManualVisible;
        private Visibility _isTroubleShooterVisible;
        private Visibility _isSupportVisible;
        private bool _isSupportPen;
        private bool _isTerraPage;
        [Import]
        private IConfigManager _ConfigManager;
        /// <summary>
        /// Used by NavigateToView and GetParent, both of which expect it to be set by the time a
        /// tile is clicked.
        /// </summary>
        [Import(typeof(INavigationManager))]
        private INavigationManager _nav;

        #endregion


        #region Public Semantic Variables

        public ObservableCollection<FilterActionItem> FilterItems
        {
            get { return _filterItems; }
        }

        /// <summary>
        /// Bound command whose parameter is the clicked tile; it is created in the constructor and
        /// dispatched by ExecuteSolution.
        /// </summary>
        public DelegateCommand<StorageDecorator> ExecuteActionCommand { get; private set; }

        /// <summary>
        /// Written only by ChangeLayout, always together with PortraitVisibility, so exactly one of
        /// the two layouts is Visible after each call.
        /// </summary>
        public Visibility LandscapeVisibility
        {
            get { return _landscapeVisibility; }
            set
            {
                _landscapeVisibility = value;
                OnPropertyChanged("LandscapeVisibility");
            }
        }

        public Visibility PortraitVisibility
        {
            get { return _portraitVisibility; }
            set
            {
                _portraitVisibility = value;
                OnPropertyChanged("PortraitVisibility");
            }
        }


        /// <summary>
        /// The five section flags start Collapsed in the constructor and change only when
        /// UpdateVisibility receives a TSEvent whose target matches them.
        /// </summary>
        public Visibility ExternalDevicesVisible
        {
            get { return _externalDevicesVisible; }
            set
            {
                _externalDevicesVisible = value;
                OnPropertyChanged("ExternalDevicesVisible");
            }
        }

        public Visibility StorageAndMediaVisible
        {
            get { return _storageAndMediaVisible; }
            set
            {
                _storageAndMediaVisible = value;
                OnPropertyChanged("StorageAndMediaVisible");
            }
        }

        public Visibility ProgramAndApplicationsVisible
        {
            get { return _programAndApplicationsVisible; }
            set
            {
                _programAndApplicationsVisible = value;
                OnPropertyChanged("ProgramAndApplicationsVisible");
            }
        }

        public Visibility NetworkAndWirelessVisible
        {
            get { return _networkAndWirelessVisible; }
            set
            {
                _networkAndWirelessVisible = value;
                OnPropertyChanged("NetworkAndWirelessVisible");
            }
        }

        public Visibility SystemVisible
        {
            get { return _systemVisible; }
            set
            {
                _systemVisible = value;
                OnPropertyChanged("SystemVisible");
            }
        }

        /// <summary>
        /// Built in the constructor. ExecuteSolutionPort reads it by position, so reordering the
        /// entries changes which section each index opens.
        /// </summary>
        public ObservableCollection<StorageDecorator> Storages
        {
            get { return _storages; }
            set
            {
                _storages = value;
                OnPropertyChanged("Storages");
            }
        }

        /// <summary>
        /// Set from the "VCC" event, which is Visible when the back end reports IsVCCInstalled.
        /// </summary>
        public Visibility IsVCCInstalled
        {
            get { return _isVccInstalled; }
            set
            {
                _isVccInstalled = value;
                OnPropertyChanged("IsVCCInstalled");
            }
        }

        /// <summary>
        /// Set from the "SystemTune-up" event, which is Visible only when the audit mode service
        /// exists and reports that audit mode is off.
        /// </summary>
        public Visibility IsTuneupVisible
        {
            get { return _isTuneupVisible; }
            set
            {
                _isTuneupVisible = value;
                OnPropertyChanged("IsTuneupVisible");
            }
        }

        public Visibility IsPELVOVANManualVisible
        {
            get { return _isPELVOVANManualVisible; }
            set
            {
                _isPELVOVANManualVisible = value;
                OnPropertyChanged("IsPELVOVANManualVisible");
            }
        }
        /// <summary>
        /// Starts Visible. DoTroubleShooterWork publishes no "TroubleShooter" event, so this keeps
        /// its constructor value unless a TSEvent with that target arrives from elsewhere.
        /// </summary>
        public Visibility IsTroubleShooterVisible
        {
            get { return _isTroubleShooterVisible; }
            set
            {
                _isTroubleShooterVisible = value;
                OnPropertyChanged("IsTroubleShooterVisible");
            }
        }

        public Visibility IsSupportVisible
        {
            get { return _isSupportVisible; }
            set
            {
                _isSupportVisible = value;
                OnPropertyChanged("IsSupportVisible");
            }
        }

        /// <summary>
        /// True only when the back end reported pen support while the constructor ran; it is not
        /// re-checked after that.
        /// </summary>
        public bool IsSupportPen
        {
            get { return _isSupportPen; }
            set
            {
                _isSupportPen = value;
                OnPropertyChanged("IsSupportPen");
            }
        }

        public bool IsTerraPage
        {
            get { return _isTerraPage; }
            set
            {
                _isTerraPage = value;
                OnPropertyChanged("IsTerraPage");
            }
        }

        /// <summary>
        /// Recomputed on every read and never announced through OnPropertyChanged, so a binding
        /// sees whatever value holds at the moment it reads.
        /// </summary>
        public Visibility ShowUACShield
        {
            get
            {
                var visibility = Visibility.Collapsed;
                // Reading Value creates the UserAccessControl instance on first use; without the
                // import the getter returns Collapsed.
                if (_userAccessControl != null && _userAccessControl.Value != null)
                {
                    visibility = _userAccessControl.Value.RequireUACShield() ? Visibility.Visible : Visibility.Collapsed;
                }
                return visibility;
            }
        }

        /// <summary>
        /// Looked up on every read, with null as the first argument, whereas the tile texts in the
        /// constructor pass "Solve".
        /// </summary>
        public string FilterPluginTitle
        {
            get { return _localizationService.GetLocalizedResource<string>(null, "07.00_PageTitle_C"); }
        }

        public string FilterPluginDescription
        {
            get { return _localizationService.GetLocalizedResource<string>(null, "07.00_Subheading_1"); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor runs in this order: subscribe to TSEvent, set the default visibilities,
        /// ensure localization is available, build the tiles, add the pen tile if needed, create
        /// the command, and last start the worker thread.
        /// </summary>
        [ImportingConstructor]
        public SolveViewModel(ISolve solve, IConfigManager configManager) : base("SOLVE_HUB")
        {

            // Subscribing before the worker thread starts at the end of the constructor means the
            // handler is registered before that thread publishes anything.
            CrossModuleCommunication<TSEvent>.Subscribe(UpdateVisibility);
            _ConfigManager = configManager;
            // Only the troubleshooter link starts Visible; every optional link and section stays
            // hidden until an event says otherwise.
            IsVCCInstalled = Visibility.Collapsed;
            IsTuneupVisible = Visibility.Collapsed;
            IsPELVOVANManualVisible = Visibility.Collapsed;
            IsSupportVisible = Visibility.Collapsed;
            IsTroubleShooterVisible = Visibility.Visible;
            NetworkAndWirelessVisible = Visibility.Collapsed;
            ExternalDevicesVisible = Visibility.Collapsed;
            SystemVisible = Visibility.Collapsed;
            ProgramAndApplicationsVisible = Visibility.Collapsed;
            StorageAndMediaVisible = Visibility.Collapsed;
            
            // MEF fills field imports only after the importing constructor returns, so this field
            // is normally still null here and is resolved from AppCore before the tile texts are
            // read from it.
            if(_localizationService == null)
            {
                _localizationService = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            }
            // Stored in the static field that DoTroubleShooterWork reads.
            _ISolveBL = solve;
            IsSupportPen = false;


            // Five tiles are always present, at indexes 0 to 4 in the order System, Program,
            // Storage, Network, Connected. Each has its identifier constant and a section title
            // and tooltip read from the "Solve" resources.
            Storages = new ObservableCollection<StorageDecorator>
                           {
                               new StorageDecorator(false, SYSTEM_NUM, _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_4"), (_localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_4t"))),
                               new StorageDecorator(false, PROGRAM_NUM, _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_2"), (_localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_2t"))), 
                               new StorageDecorator(false, STORAGE_NUM, _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_6"), (_localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_6t"))), 
                               new StorageDecorator(false, NETWORK_NUM, _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_3"), (_localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_3t"))), 
                               new StorageDecorator(false, CONNECTED_NUM, _localizationService.GetLocalizedResource<string>("Solve", "07.00_Section_5"), _localizationService.GetLocalizedResource<string>("Solve", "07.00_Tooltip_5t"))
                           };


            // When the back end is missing, or pen support is not reported, there is no touch tile
            // and Storages keeps five entries.
            if (_ISolveBL != null)
            {
                if (_ISolveBL.IsSupportPen())
                {
                    IsSupportPen = true;
                    if (_penSupport == null)
                    {
                        _penSupport = AppCore.ApplicationService.GetInstanceOf<ListViewSupport>();
                    }
                    _penSupport.IsSupportPen = true;
                    // Appended last, so the touch tile is index 5; it reads its texts with an
                    // empty module name and keys in a different pattern from the other tiles.
                    Storages.Add(
                        new StorageDecorator(false, TOUCH_NUM, _localizationService.GetLocalizedResource<string>("", "7.0_Title_11"),
                                             _localizationService.GetLocalizedResource<string>("", "7.0_Description_21")));
                }
            }

            ExecuteActionCommand = new DelegateCommand<StorageDecorator>(ExecuteSolution);
            // The back-end queries in DoTroubleShooterWork run on this thread, so the constructor
            // returns without waiting for them. As a background thread it does not keep the
            // process alive at shutdown.
            var workThread = new Thread(DoTroubleShooterWork) { IsBackground = true, Name = "Call to Solve BL", Priority = ThreadPriority.Normal };
            workThread.Start();
            

        }
    #endregion

        #region Normal Methods

        /// <summary>
        /// Change the layout to Portrait or Landscape depending on the screen resolution
        /// </summary>
        public void ChangeLayout()
        {
            // Example: a 1920 by 1080 primary screen selects landscape. A 1080 by 1920 screen, or
            // a square one where width equals height, selects portrait.
            if (SystemParameters.PrimaryScreenWidth > SystemParameters.PrimaryScreenHeight)
            {
                LandscapeVisibility = Visibility.Visible;
                PortraitVisibility = Visibility.Collapsed;
            }
            else
            {
                LandscapeVisibility = Visibility.Collapsed;
                PortraitVisibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// The index is a position in Storages: 0 to 4 are always valid, and 5 is valid only when
        /// the pen tile was added. Any other index throws ArgumentOutOfRangeException from the
        /// collection.
        /// </summary>
        public void ExecuteSolutionPort(int index)
        {
            ExecuteSolution(Storages[index]);
        }

        private void ExecuteSolution(StorageDecorator storage)
        {
            // The tile must not be null. Each case returns after navigating, and a StorageNum that
            // matches no constant does nothing.
            switch (storage.StorageNum)
            {
                case SYSTEM_NUM:
                    NavigateToSystem();
                    return;
                case PROGRAM_NUM:
                    NavigateToProgramAndApplications();
                    return;
                case STORAGE_NUM:
                    NavigateToStorageAndMedia();
                    return;
                case NETWORK_NUM:
                    NavigateToNetworkAndWireless();
                    return;
                case CONNECTED_NUM:
                    NavigateToExternalDevices();
                    return;
                case TOUCH_NUM:
                    NavigateToTouchSupport();
                    return;
            }
        }

        /// <summary>
        /// Runs on the worker thread and changes no properties itself; it only publishes TSEvents,
        /// which UpdateVisibility turns into property changes. Each of its two blocks does nothing
        /// while the static back end is null.
        /// </summary>
        private static void DoTroubleShooterWork()
        {
            if (_ISolveBL != null)
            {
                // The VCC, PELVOVANManual and Support events are always published once the back
                // end is present, each carrying Visible or Collapsed according to its back-end
                // check.
                CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                              {
                                                                  EventTarget = "VCC",
                                                                  ItemVisibility = (_ISolveBL.IsVCCInstalled() ? Visibility.Visible : Visibility.Collapsed)
                                                              });
                CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                              {
                                                                  EventTarget = "PELVOVANManual",
                                                                  ItemVisibility = (_ISolveBL.IsPELVOVANManualVisible() ? Visibility.Visible : Visibility.Collapsed)
                                                              });
                CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                              {
                                                                  EventTarget = "Support",
                                                                  ItemVisibility = (_ISolveBL.IsSupportVisible() ? Visibility.Visible : Visibility.Collapsed)
                                                              });
                // Audit mode inverts the flag, so the tune-up link is hidden while in audit mode.
                // If the service cannot be resolved, no event is sent and IsTuneupVisible keeps
                // its Collapsed default.
                var mode = AppCore.ApplicationService.GetInstanceOf<IAuditMode>();
                if (mode != null)
                {
                    CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                    {
                        EventTarget = "SystemTune-up",
                        ItemVisibility = (mode.IsInAuditMode() ? Visibility.Collapsed : Visibility.Visible)

                    });
                }
            }

            // Only the six category names tested below are published, and each is published as
            // Visible. A category the back end does not return is never shown, because nothing
            // here sends Collapsed. Example: if GetCategories returns Network and Storage, two
            // events go out; NetworkAndWirelessVisible and StorageAndMediaVisible become Visible,
            // and the other sections stay Collapsed.
            if (_ISolveBL != null)
            {
                var newList = _ISolveBL.GetCategories();
                foreach (var tsCat in newList)
                {
                    // String.Equals(string) compares ordinally and case-sensitively, so a name
                    // such as "storage" matches none of these branches and is skipped.
                    if (tsCat.Name.Equals("Input"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                                      {
                                                                          EventTarget = tsCat.Name,
                                                                          ItemVisibility = Visibility.Visible
                                                                      });
                    }
                    else if (tsCat.Name.Equals("Storage"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                                      {
                                                                          EventTarget = tsCat.Name,
                                                                          ItemVisibility = Visibility.Visible
                                                                      });
                    }
                    else if (tsCat.Name.Equals("Applications"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                                      {
                                                                          EventTarget = tsCat.Name,
                                                                          ItemVisibility = Visibility.Visible
                                                                      });
                    }
                    else if (tsCat.Name.Equals("Network"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                                      {
                                                                          EventTarget = tsCat.Name,
                                                                          ItemVisibility = Visibility.Visible
                                                                      });
                    }
                    else if (tsCat.Name.Equals("System"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                                      {
                                                                          EventTarget = tsCat.Name,
                                                                          ItemVisibility = Visibility.Visible
                                                                      });
                    }

                    else if (tsCat.Name.Equals("Touch"))
                    {
                        CrossModuleCommunication<TSEvent>.Publish(new TSEvent
                                                                      {
                                                                          EventTarget = tsCat.Name,
                                                                          ItemVisibility = Visibility.Visible
                                                                      });
                    }

                }


            }
        }

        /// <summary>
        /// Changes the visibility of the options on the Home View
        /// according to the target of the received event.
        /// </summary>
        /// <param name="o"></param>
        private void UpdateVisibility(object o)
        {
            // Any message that is not a TSEvent is ignored.
            var tsEvent = o as TSEvent;
            if (tsEvent == null) return;

            // The first matching target wins, and an unrecognised target leaves every property
            // unchanged.
            if (tsEvent.EventTarget.Equals("VCC"))
            {
                IsVCCInstalled = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("SystemTune-up"))
            {
                IsTuneupVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("PELVOVANManual"))
            {
                IsPELVOVANManualVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("TroubleShooter"))
            {
                IsTroubleShooterVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("Support"))
            {
                IsSupportVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("Input"))
            {
                // Target names come from the back end's category names, not the property names:
                // "Input" drives the external devices section and "Applications" drives the
                // programs section.
                ExternalDevicesVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("Storage"))
            {
                StorageAndMediaVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("Network"))
            {
                NetworkAndWirelessVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("Touch"))
            {
                NetworkAndWirelessVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("Applications"))
            {
                ProgramAndApplicationsVisible = tsEvent.ItemVisibility;
            }
            else if (tsEvent.EventTarget.Equals("System"))
            {
                SystemVisible = tsEvent.ItemVisibility;
            }
        }

        /// <summary>
        /// Every NavigateTo method follows the same steps: log a click metric, give the view its
        /// parent hub entry, then navigate to it.
        /// </summary>
        public void NavigateToNetworkAndWireless()
        {
            MetricsController.LogItem("Troubleshooter", "NetworkAndWireless", "Click");    // LOGGING 12/19/12
            // The parent is set before navigating. It is null when the hub has no entry under the
            // key GetParent looks for.
            _networkListView.Value.SetParent(GetParent());
            NavigateToView(_networkListView.Value);
        }

        public void NavigateToProgramAndApplications()
        {
            MetricsController.LogItem("Troubleshooter", "ProgramsAndSoftware", "Click");    // LOGGING 12/19/12
            _programListView.Value.SetParent(GetParent());
            NavigateToView(_programListView.Value);
            // Runs only for this section, after NavigateToView has returned, on the caller's
            // thread.
            _ISolveBL.RunFlightDataRecorder();

        }

        public void NavigateToExternalDevices()
        {
            MetricsController.LogItem("Troubleshooter", "ConnectedDevices", "Click");    // LOGGING 12/19/12
            _externalDeviceListView.Value.SetParent(GetParent());
            NavigateToView(_externalDeviceListView.Value);
        }

        public void NavigateToStorageAndMedia()
        {
            MetricsController.LogItem("Troubleshooter", "StorageAndMedia", "Click");    // LOGGING 12/19/12

            _storageListView.Value.SetParent(GetParent());

            NavigateToView(_storageListView.Value);
        }

        public void NavigateToSystem()
        {
            MetricsController.LogItem("Troubleshooter", "System", "Click");    // LOGGING 12/19/12
            _systemListView.Value.SetParent(GetParent());
            NavigateToView(_systemListView.Value);
        }

        public void NavigateToTouchSupport()
        {
            MetricsController.LogItem("Troubleshooter", "TouchAndPen", "Click");    // LOGGING 12/19/12
            _touchListView.Value.SetParent(GetParent());
            NavigateToView(_touchListView.Value);
        }


        /// <summary>
        /// Passes null as the navigation manager's second argument.
        /// </summary>
        public void NavigateToView(IPlugin plugin)
        {
            _nav.NavigateTo(plugin, null);
        }
        /// <summary>
        /// Looks up the hub plugin stored under one fixed key and returns null when that key is
        /// absent, so callers may pass null to SetParent.
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> GetParent()
        {
            if (_nav.GetHubPlugins().ContainsKey("02.00_MenuItem_7"))
            {
                return _nav.GetHubPlugins()["02.00_MenuItem_7"];
            }
            else return null;
        }

        /// <summary>
        /// Control the appearance of first grid on Home screen.
        /// </summary>
        public Visibility GridOneVisibility
        {
            get
            {
                // A fixed value with no change notification, so the first grid is always hidden.
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only publishes the message; the work happens in whichever module handles SystemTuneupXME
        /// with that target, and nothing happens here if none handles it.
        /// </summary>
        public void PerformSystemTuneup()
        {
            //Publish event to navigate to One-Click Care
            CrossModuleCommunication<SystemTuneupXME>.Publish(new SystemTuneupXME()
            {
                EventTarget = "OneClickCare"
            });

        }
        #endregion
    }
}
