/*
 * A hub tile for the history view, exported through MEF with the title, text, group and order
 * given in its attributes. The control itself serves as its hub visual. A click logs a metric and
 * then navigates through the lazily imported "HistoryView" plugin.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;
using WelbeLio.Metrics;

namespace AdvancedToolsPL.View.Hub
{
    [HubItemExport(
       SecurityKey = "ADVANCED_TOOLS",
       HubItemTitleId = "8.H_HubAreaTitle_4a",
       HubItemTextId = "8.H_HubAreaText_4b",
       GroupName = "AdvancedTools",
        Order = 30),
    PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemHistory : UserControl, IHubItem
    {
        // page links.
        [Import("HistoryView", AllowRecomposition = true)]
        private Lazy<IPlugin, IPluginMetadata> _historyView;


        public HubItemHistory()
        {
            InitializeComponent();
        }

        #region IHubItem
        // This class can provide a colorful version of itself for the hub
        // if no colorful version is available then normal will be used.
        public UIElement GetHubItemVisual()
        {
            return this;
        }


        public void NavigateToContent()
        {
            MetricsController.LogItem("Tools", "History", "Click", null);
            // Reading Value creates the imported plugin on first use, so the view is only built
            // when the tile is clicked.
            _historyView.Value.NavigateToView();
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            // Returns the same lazy import, so the shell can read the plugin metadata without
            // creating the view.
            get { return _historyView; }
        }


        /// <summary>
        /// Does nothing and TextChange is never raised, so the tile keeps the text ids from its
        /// export attribute.
        /// </summary>
        public void Initialize()
        {
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
