/*
 * A single shared window that shows advisor text with two inline links and guards its display with
 * an application-wide exclusive lock. The constructor builds the text from a localized string, and
 * the link handlers open addresses read from configuration. Closing is turned into hiding plus
 * releasing the lock, so the same instance can be shown again. Showing goes through TryToGetLock:
 * when the lock is refused, a background thread republishes the same request message after a short
 * pause, so a receiver of that message tries again.
 */
namespace SolvePL.View
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.ComponentModel.Composition;
    using WelbeLio.PubSub;
    using System.Windows.Documents;
    using WelbeLio.Localization;
    using WelbeLio.ShowHelp;
    using SolvePL.ViewModel;
    using SolveAPI;
    using WelbeLio.App;
    using WelbeLio.StateManager;
    using System.Threading;

    /// <summary>
    /// Interaction logic for DTDAdvisorsBox.xaml
    /// </summary>
    
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]    
    public partial class DTDAdvisorsBox : Window
    {
        private TroubleshootersBaseViewModel _viewModel;
        [Import]
        ILocalizationService _localizationService;
        [Import(typeof(WelbeLio.ShowHelp.ILaunchHelp))]
        private ILaunchHelp _iLanuchHelp;
        [Import(typeof(SolveAPI.ISolve))]
        private SolveAPI.ISolve _solve;
        [Import]
        private WelbeLio.App.IConfigManager _solveConfigMgr;
        [Import]
        private WelbeLio.APIs.ILaunchBrowser _iLaunchBrowser;
        /// <summary>
        /// Replaced on every RequestLockThenShow call; each thread it holds ends after a single
        /// publish, so it is never joined or reused.
        /// </summary>
        private Thread _backgroundThread;
        
        #region Constructor

        /// <summary>
        /// The Constructor
        /// </summary>
        [ImportingConstructor]
        public DTDAdvisorsBox( WelbeLio.Localization.ILocalizationService localizationService)
        {
            InitializeComponent();
            this.ResizeMode = ResizeMode.NoResize;

            _localizationService = localizationService;

            if (_localizationService != null)
            {
                string description = _localizationService.GetLocalizedResource<string>("Solve", "07.15_Description_1a");
                // The description carries two '*' markers where the links go; for example "Use *
                // or * now" splits into "Use ", " or " and " now", and the links are placed
                // between those three pieces.
                string[] parts = description.Split('*');
                // Any other marker count, such as none or three, falls through to the plain
                // assignment below, which shows the whole string including its asterisks.
                if (parts.Length == 3)
                {
                    // The content-end pointer is captured once and each text Run is inserted at
                    // it, while the links are appended to Inlines between those insertions.
                    TextPointer end = AdvisorText.ContentEnd;
                    new Run(parts[0], end);

                    Hyperlink backstageLink = new Hyperlink(new Run(_localizationService.GetLocalizedResource<string>("Solve", "07.15_Backstage_3")));
                    // A NavigateUri lets the Hyperlink raise RequestNavigate on click; the page
                    // actually opened is decided by the Backstage handler from configuration.
                    backstageLink.NavigateUri = new Uri("http://www.vendor.example");
                    backstageLink.RequestNavigate += Backstage;
                    AdvisorText.Inlines.Add(backstageLink);

                    new Run(parts[1], end);

                    Hyperlink remoteLink = new Hyperlink(new Run(_localizationService.GetLocalizedResource<string>("Solve", "07.15_BackstageRemote_4")));
                    remoteLink.NavigateUri = new Uri("http://www.vendor.example");
                    remoteLink.RequestNavigate += BackstageRemote;
                    AdvisorText.Inlines.Add(remoteLink);

                    new Run(parts[2], end);
                    // Returning here skips the plain-text fallback, so the built inlines are not
                    // overwritten.
                    return;
                }
                AdvisorText.Text = _localizationService.GetLocalizedResource<string>("Solve", "07.15_Description_1a");
            }
        }

        /// <summary>
        /// Reacts only to a SolveXME whose EventTarget is "ExclusiveAllLock"; other objects are
        /// ignored. A granted Exclusive_All lock shows the window at once, while a refusal hands
        /// off to RequestLockThenShow for a delayed retry.
        /// </summary>
        void TryToGetLock(object o)
        {
            SolveXME solveMsg = o as SolveXME;

            if (solveMsg != null && solveMsg.EventTarget.Equals("ExclusiveAllLock"))
            {
                if (AppCore.StateManager.RequestLock(this, LockType.Exclusive_All))
                    this.Show();
                else
                    RequestLockThenShow();
            }
        }

        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            return;
        }

        #endregion

        #region Properties
        /// <summary>
        /// MEF assigns this import after construction; the setter stores the view model and makes
        /// it the window's DataContext, so bindings in the XAML resolve against it.
        /// </summary>
        [Import]
        private TroubleshootersBaseViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }
        #endregion

        #region Event Handlers

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling the close keeps this shared instance alive, so any Close call, from
            // Button_Click or a "close" UI event, ends as a hide that also releases this window's
            // lock through ISolve.
            e.Cancel = true;
            _solve.ReleaseMyLock();
            this.Hide();
        }

        private void HelpIcon_Click(object sender, RoutedEventArgs e)
        {
            // Passes the same help index that ExternalDeviceListView reports as its HelpFileIndex.
            _iLanuchHelp.ShowHelp(50000);
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            return;
        }

        /// <summary>
        /// When exclusive lock happen by tirgger of wake device event, we go here
        /// </summary>
        public void RequestLockThenShow()
        {
            // Runs the retry off the UI thread; as a background thread it does not keep the
            // process alive at exit.
            _backgroundThread = new System.Threading.Thread(WaitForLock);
            _backgroundThread.IsBackground = true;
            _backgroundThread.Name = "Wait thread for getting exclusive lock";
            _backgroundThread.Priority = ThreadPriority.Normal;
            _backgroundThread.Start();
        }

        static void WaitForLock()
        {
            // The 5 ms pause spaces out retries, since each refusal in TryToGetLock starts another
            // thread that republishes the same request.
            Thread.Sleep(5);
            WelbeLio.App.CrossModuleCommunication<WelbeLio.PubSub.SolveXME>.Publish(new WelbeLio.PubSub.SolveXME() { EventTarget = "ExclusiveAllLock" });
        }

        #endregion

        private void Backstage(object sender, RoutedEventArgs e)
        {
            // Nothing opens when the BackstageWebsite setting is missing or empty.
            string url = _solveConfigMgr.GetConfig("Solve", "BackstageWebsite", null);
            if (!String.IsNullOrEmpty(url))
            {
                _iLaunchBrowser.LaunchBrowser(url);
            }
        }

        private void BackstageRemote(object sender, RoutedEventArgs e)
        {
            // Unlike Backstage, a missing or empty BackstageWebsiteRemote setting falls back to a
            // fixed address, so this link always opens something.
            string url = _solveConfigMgr.GetConfig("Solve", "BackstageWebsiteRemote", null);
            if (!String.IsNullOrEmpty(url))
            {
                _iLaunchBrowser.LaunchBrowser(url);
            }
            else
            {
                url = "http://companion.example";
                _iLaunchBrowser.LaunchBrowser(url);
            }
        }
    }
}
