using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using static WelbeLio.App.AppCore;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace AboutPELVOVANHubPL.View.Hub
{
    /// <summary>
    ///     Code behind of HubItem for safety information.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_6a", "09.H_HubAreaText_12",
        "AboutPELVOVANHub", 40)]
    public partial class HubItemSafetyInfo : UserControl, IHubItem
    {
        #region Constructors

        /// <summary>
        ///     default constructor.
        /// </summary>
        public HubItemSafetyInfo()
        {
            // This must run before SetHubItemIcon, because SafetyInfoIcon is null until the XAML
            // is loaded.
            InitializeComponent();

            // This is called from the constructor, before MEF fills the imports, so
            // _localizationSupport is still null at this point.
            SetHubItemIcon();
        }

        #endregion

        #region IMPORTS -

        /// <summary>
        ///     Creates a Hub Navigational Item in the Hub View, this item when clicked
        ///     will do a NavigateToContent()
        /// </summary>
        [Import("SafetyInfoView")]
        private Lazy<IPlugin, IPluginMetadata> _safetyInfoView;


        /// <summary>
        ///     Object used to get the localzation from MEF.
        /// </summary>
        [Import]
        private ILocalizationSupport _localizationSupport;

        #endregion

        #region IHubItem Members

        /// <summary>
        ///     Returns the System.Windows.UIElement that is associated to this hub item.
        /// </summary>
        /// <returns>Associated System.Windows.UIElement instance.</returns>
        public System.Windows.UIElement GetHubItemVisual()
        {
            return this;
        }

        /// <summary>
        ///     Navigates to the content.
        /// </summary>
        public void NavigateToContent()
        {
            // The first access to Value creates the SafetyInfoView plugin, and later clicks reuse
            // it.
            _safetyInfoView.Value.NavigateToView();
        }

        /// <summary>
        ///     Returns a reference back to the parent object
        /// </summary>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // This exposes the lazy wrapper, so its metadata can be read without building the
            // view.
            get { return _safetyInfoView; }
        }


        /// <summary>
        ///     Initializes the properties of this instance.
        /// </summary>
        public void Initialize()
        {
        }

        /// <summary>
        ///     Event that my be raised by the UserControl  that will expose text to the parent Plugin for
        ///     it to display when focus is on this HubItem.  This is a Hub specific requirement
        /// </summary>
        public event EventHandler<HubItemTextEventArgs> TextChange;

        #endregion

        #region Methods

        /// <summary>
        ///     Sets the icon for the hub item.
        /// </summary>
        private void SetHubItemIcon()
        {
            var region = string.Empty;
            // Any failure in the region lookup or the image creation is swallowed. The tile is
            // then left without an icon instead of the constructor throwing.
            try
            {
                // Because the import is not yet set during construction, the service is fetched
                // from ApplicationService.
                if (_localizationSupport == null)
                    _localizationSupport = ApplicationService.GetInstanceOf<ILocalizationSupport>();
                region = _localizationSupport.GetCurrentRegion();
                // Only an exact match with the EU region name selects the EU icon. Every other
                // region, including an empty string, gets the US icon. A null region throws here
                // and ends in the catch with no icon.
                if (region.Equals(_localizationSupport.GetRegionName(RegionEnum.EU)))
                {
                    // This pack URI points into this assembly's Assets folder. The PNG has to be
                    // compiled in as a resource, or loading it fails.
                    var uriSource =
                        new Uri(
                            "pack://application:,,,/AboutPELVOVANHubPL;component/Assets/heat_caution_eu.png",
                            UriKind.RelativeOrAbsolute);
                    SafetyInfoIcon.Source = new BitmapImage(uriSource);
                }
                else
                {
                    // This is the fallback icon for every region that is not EU.
                    var uriSource =
                        new Uri(
                            "pack://application:,,,/AboutPELVOVANHubPL;component/Assets/heat_caution_us.png",
                            UriKind.RelativeOrAbsolute);
                    SafetyInfoIcon.Source = new BitmapImage(uriSource);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion
    }
}
