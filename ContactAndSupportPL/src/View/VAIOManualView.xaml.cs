/*
 * Hosts an embedded web browser for the manual as a shared plugin page that asks for an expanded
 * shell size. The caller sets URL and then calls SetData. SetData classifies the content as local
 * when the URL names localhost, and it sizes a grid row in the page's own view model. On the first
 * Page_Loaded the browser is fetched from the application service, placed over WebBorder and
 * pointed at the URL. Later loads do nothing, so changes to the URL or content type made after
 * that never reach the browser. VisibleWindow and HideWindow show or hide the browser window and
 * do nothing before it exists.
 */
#region

using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using ContactAndSupportPL.ViewModel;
using WelbeLio;
using WelbeLio.APIs;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

#endregion

namespace ContactAndSupportPL.View {
    #region

    #endregion

    [PluginExport("VAIOManualView", "09.H_NavBar_A", "01.3.1_MenuOption_3", PluginType.SubView, "VAIOManualView", 100, "ABOUT_PELVOVAN")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    public partial class VAIOManualView : IPlugin, IWebBrowserControl {
        #region fields

        private readonly ILocalizationService _localizationService;
        private readonly INavigationManager _navigationManager;
        private const string LOCALHOST = "localhost";
        private string _url = string.Empty;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        /// <summary>
        /// Created with the field and bound as DataContext in the constructor, so this view model
        /// is not supplied by MEF.
        /// </summary>
        private VAIOManualViewModel _vmViewModel = new VAIOManualViewModel();

        /// <summary>
        /// Starts as Online. SetData can only move it to Local, and nothing here sets it back.
        /// </summary>
        private WebContentsType _webContentType = WebContentsType.Online;

        private IEmbeddedWebBrowser _embeddedWB = null;

        /// <summary>
        /// Guards Page_Loaded so the browser is placed and given its URL only once per instance.
        /// Because this is a shared part, that instance lasts across navigations.
        /// </summary>
        private bool _hasLoaded = false;
        #endregion

        #region constructor

        [ImportingConstructor]
        public VAIOManualView(INavigationManager navigationManager, ILocalizationService localizationService) {
            InitializeComponent();

            _navigationManager = navigationManager;
            _localizationService = localizationService;
            DataContext = _vmViewModel;
        }

        #endregion

        #region properties

        public string URL {
            get { return _url; }
            set { _url = value; }
        }

        #endregion

        #region interface methods

        public UIElement GetUIView() {
            return this;
        }

        public string GetTitle() {
            return (string)_localizationService.GetLocalizedResource("VAIOManualView", "01.3.1_MenuOption_3");
        }

        public NavItem GetParent() {
            return _parentPlugin != null
                       ? new NavItem { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin }
                       : null;
        }

        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin) {
            _parentPlugin = plugin;
        }

        public void SetData(object data) {
            // The data argument is ignored and only _url is checked, case-insensitively. For
            // example, a URL containing LOCALHOST in any case becomes Local, and the row height
            // below becomes 36.
            if (_url.ToLowerInvariant().Contains(LOCALHOST)) {
                _webContentType = WebContentsType.Local;
            }

            // Only Tablet content gets the taller 66 row. Online and Local content both get 36.
            if (_webContentType == WebContentsType.Tablet) {
                _vmViewModel.dGridHeight = 66;
            } else {
                _vmViewModel.dGridHeight = 36;
            }
        }

        /// <summary>
        /// The browser's window is shown before navigating; on the first visit Page_Loaded
        /// creates and places it.
        /// </summary>
        public void NavigateToView() {
            VisibleWindow();
            _navigationManager.NavigateTo(this);
        }

        public ShellState RequestedSize {
            get { return ShellState.Expanded; }
        }

        public string HubKey {
            get { return "02.00_MenuItem_5"; }
        }

        public string HelpFilePath {
            get { return string.Empty; }
        }

        public int HelpFileIndex {
            get { return 30200; }
        }

        public bool SwitchPluginOnCreateBreadcrumb {
            get { return true; }
        }

        //For VAIO Manual
        public void VisibleWindow() {
            if (null != _embeddedWB) {
                _embeddedWB.VisibleWBWindow();
            }
        }

        public void HideWindow() {
            if (null != _embeddedWB) {
                _embeddedWB.HideWBWindow();
            }
        }
        #endregion

        #region events

        private void Page_Loaded(Object sender, RoutedEventArgs e) {
            if (!_hasLoaded) {
                if (null == _embeddedWB) {
                    _embeddedWB = ApplicationService.GetInstanceOf<IEmbeddedWebBrowser>();
                }
                _embeddedWB.GetPlacement(WebBorder);
                // Sends whatever URL and content type are set at first load, so both must be in
                // place before the page loads.
                _embeddedWB.SetTargetURL(_url, _webContentType);
                _hasLoaded = true;
            }
        }
        #endregion
    }
}
