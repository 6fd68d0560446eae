using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using static WelbeLio.App.AppCore;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.Metrics;

namespace AboutPELVOVANHubPL.View.Hub
{
    /// <summary>
    /// Xmal Code behind class for HubItemIntroduction
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_11a1", "09.H_HubAreaText_11b1", "AboutPELVOVANHub", 80)]
    public partial class HubItemIntroduction : UserControl, IHubItem
    {
        #region Constructor  All block (i.e. constructor, destructor, etc.)

        /// <summary>
        /// Default Constructor for HubItemIntroduction
        /// </summary>
        public HubItemIntroduction()
        {
            // MEF fills _introductionView after this constructor, so nothing here may touch it.
            this.InitializeComponent();
        }

        #endregion Constructor  All block (i.e. constructor, destructor, etc.)

        #region IMPORTS - 

        /// <summary>
        /// Creates a Hub Navigational Item in the Hub View, this item when clicked
        /// will do a NavigateToContent()
        /// </summary>
        [Import("IntroductionView")]
        private Lazy<IPlugin, IPluginMetadata> _introductionView;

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
            // The click is logged before navigating, so it is recorded even if navigation throws.
            MetricsController.LogItem("AboutPELVOVAN", "IntroductMiteVel", "Click");
            // The first access to Value creates the IntroductionView plugin. Later clicks reuse
            // the same instance.
            _introductionView.Value.NavigateToView();
        }

        /// <summary>
        /// Returns a reference back to the parent object
        /// </summary>
        /// <returns></returns>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // This returns the lazy wrapper itself, so callers can read the plugin metadata
            // without creating the view.
            get { return _introductionView; }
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
