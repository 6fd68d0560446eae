using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
using WelbeLio.Plugins;

namespace AboutPELVOVANHubPL.View.Hub
{
    /// <summary>
    /// Xmal Code behind class for HubItemTipsAndTricks, this is an item the Hub View will 
    /// display, this is typically a button that the user clicks on to navigate to the
    /// content.
    /// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
    [HubItemExport("ABOUT_PELVOVAN", "09.H_HubAreaTitle_4a", "09.H_HubAreaText_4b", "AboutPELVOVANHub", 50)]
    public partial class HubItemTipsAndTricks : UserControl, IHubItem
    {
        #region Constructor  All block (i.e. constructor, destructor, etc.)

        /// <summary>
        /// Default Constructor for HubItemTipsAndTricks
        /// </summary>
        public HubItemTipsAndTricks()
        {
            // MEF sets _ttView only after this constructor, so it cannot be used here.
            this.InitializeComponent();
        }

        #endregion Constructor  All block (i.e. constructor, destructor, etc.)

        #region IMPORTS - 

        /// <summary>
        /// Creates a Hub Navigational Item in the Hub View, this item when clicked
        /// will do a NavigateToContent()
        /// </summary>
        [Import("TipsAndTricksView")]
        private Lazy<IPlugin, IPluginMetadata> _ttView;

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
			// The first access to Value creates the TipsAndTricksView plugin. Later clicks reuse
			// it. No metric is logged for this tile.
			_ttView.Value.NavigateToView();
        }

        /// <summary>
        /// Returns a reference back to the parent object
        /// </summary>
        /// <returns></returns>
        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // This returns the lazy wrapper, so its metadata is available without creating the
            // view.
            get { return _ttView; }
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
