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
       HubItemTitleId = "8.H_HubAreaTitle_2a",
       HubItemTextId = "8.H_HubAreaText_2b",
       GroupName = "AdvancedTools",
       Order = 20),
    PartCreationPolicy(CreationPolicy.Shared)]
    public partial class HubItemDiagnostics : UserControl, IHubItem
    {
        #region variables
        // This is the single view for the plugin.
        [Import("DiagnosticsView")]
        private Lazy<IPlugin, IPluginMetadata> _diagnosticsView;
        #endregion

        // Default constructor.
        public HubItemDiagnostics()
        {
           InitializeComponent();
            // Binding to itself lets the XAML read this control's own members.
            this.DataContext = this;
        }


        #region IHubItem
        // This class can provide a colorful version of itself for the hub
        // if no colorful version is available then normal will be used.
        public UIElement GetHubItemVisual()
        {
            return this;
        }


        /// <summary>
        /// The click is logged first. Reading Value builds the diagnostics view on first use, so
        /// only the first click pays that cost.
        /// </summary>
        public void NavigateToContent()
        {
            MetricsController.LogItem("Tools", "Diagnostics", "Click", null);
            _diagnosticsView.Value.NavigateToView();
        }

        public Lazy<IPlugin, IPluginMetadata> Plugin
        {
            get { return _diagnosticsView; }
        }

        public void Initialize()
        { 
        }

        public event EventHandler<HubItemTextEventArgs> TextChange;
        #endregion
    }
}
