using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WelbeLio.Plugins;
using WelbeLio.Metrics;

namespace AboutPELVOVANHubPL.View.Hub
{
    /// <summary>
    /// Code behind of HubItem for About Pelvovan Information
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_2a", "09.H_HubAreaText_2b", "AboutPELVOVANHub", 10)]
    public partial class HubItemSystemInfo : UserControl, IHubItem
    {
        #region Constructor  All block (i.e. constructor, destructor, etc.)

        /// <summary>
        /// Default Constructor for HubItemSystemInfo
        /// </summary>
        public HubItemSystemInfo()
        {
            // The _sysInfoView import is not yet set while this constructor runs.
            this.InitializeComponent();

        }

        #endregion Constructor  All block (i.e. constructor, destructor, etc.)

        #region IMPORTS - 

        /// <summary>
        /// Creates a Hub Navigational Item in the Hub View, this item when clicked
        /// will do a NavigateToContent()
        /// </summary>
        [Import("SystemInfoView")]
        private Lazy<IPlugin, IPluginMetadata> _sysInfoView;

        #endregion IMPORTS

        #region IHubItem Members

        /// <summary>
        /// Returns the UIElement this plugin creates
        /// </summary>
        /// <returns>The UIElement associated with this plugin</returns>
        public System.Windows.UIElement GetHubItemVisual()
        {
            return this;
        }

        /// <summary>
        /// Navigates to the correct content for this hub item
        /// </summary>
        public void NavigateToContent()
        {
            // The click is logged before navigating, so the metric is written even if the view
            // fails to open.
            WelbeLio.Metrics.MetricsController.LogItem("AboutPELVOVAN", "SystemInformation", "Click");
            // The first access to Value creates the SystemInfoView plugin. Every later click
            // navigates to that same instance.
            _sysInfoView.Value.NavigateToView();
        }

        /// <summary>
        /// Returns a reference back to the parent object
        /// </summary>
        /// <returns></returns>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // This is the same lazy that NavigateToContent uses. Reading it does not create the
            // view.
            get { return _sysInfoView; }
        }


        ///<summary>
        ///Method to Initialize 
        ///</summary>
        public void Initialize()
        {

        }

        /// <summary>
        /// Event that my be raised by the UserControl  that will expose text to the parent Plugin for 
        /// it to display when focus is on this HubItem.  This is a Hub specific requirement
        /// </summary>
        public event EventHandler<HubItemTextEventArgs> TextChange;

        #endregion IHubItem Members
    }
}
