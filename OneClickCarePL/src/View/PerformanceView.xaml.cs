/*
 * A content page that MEF creates once and shares, showing the performance results of the imported
 * OCCViewModel in a grid. Importing the view model sets its ModelViewType to Performance and makes
 * it the DataContext. GetUIView sets that type again each time the page is shown. The host links
 * this page to a parent with SetParent, which GetParent then uses to build a breadcrumb item.
 * NavigateToView only goes to the page after the view model reports itself valid. Column widths
 * are scaled on resize as percentages of the grid's width.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using OneClickCarePL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace OneClickCarePL.View
{
    /// <summary>
    ///     Companion class for Performance View
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExport("PerformanceContentView", "05.00_NavBar_A", null, PluginType.Content,
        "OneClickCare", 10, "OneClickCare", "", "")]
    [Export]
    public partial class PerformanceView : Page, IPlugin
    {
        private OCCViewModel _viewModel;
        /// <summary>
        /// Set by MEF after the constructor runs, so GetTitle can only be called once composition
        /// has finished.
        /// </summary>
        [Import] private ILocalizationService _localizationService;
        private readonly INavigationManager _navigationManager;

        private Lazy<IPlugin, IPluginMetadata> _parentPlugin;

        [Import]
        public OCCViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // Sets the type the view model reports before any binding reads it through the
                // DataContext.
                _viewModel.ModelViewType = StatusType.Performance;
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// MEF calls this constructor and supplies the navigation manager that NavigateToView uses.
        /// </summary>
        [ImportingConstructor]
        public PerformanceView(INavigationManager navigationManager)
        {
            InitializeComponent();
            _navigationManager = navigationManager;
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            // Sets Performance again on every display, so a different type set earlier on this
            // instance is replaced before the page is returned.
            _viewModel.ModelViewType = StatusType.Performance;
            return this;
        }

        public string GetTitle()
        {
            return (string) _localizationService.GetLocalizedResource("", "02.00_DynamicTile_2");
        }

        public NavItem GetParent()
        {
            // Stays null until SetParent receives a plugin. Reading Value creates the parent
            // plugin if it does not exist yet, then asks it for its title.
            if (_parentPlugin != null)
            {
                return new NavItem
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };
            }
            return null;
        }

        /// <summary>
        ///     Set the value of parent so that the PluginNavigator can use this property when activating the View
        /// </summary>
        /// <param name="plugin">The instance of the parent plugin</param>
        public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        public void SetData(Object data)
        {
        }

        public void NavigateToView()
        {
            // When the check fails, the call does nothing and the current page stays on screen.
            if (_viewModel.IsOneClickCareValid())
            {
                _navigationManager.NavigateTo(this);
            }
        }

        public ShellState RequestedSize
        {
            get { return ShellState.Collapsed; }
        }

        public string HubKey
        {
            get { return "05.00_NavBar_A"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 20200; } //OCC Performance
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // The link acts on the selected row and does nothing when no row is selected.
            if (DataGrid_Standard.SelectedItem != null)
            {
                _viewModel.ExecuteMoreInfo(DataGrid_Standard.SelectedItem);
            }
        }

        private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each column's MinWidth is read as a percentage of the grid's current width. For
            // example, MinWidth 25 on an 800-wide grid gives a width of 200. Columns with MinWidth
            // 0 keep their own width, and nothing changes while the grid has no width yet.
            var dataGrid = (DataGrid) sender;
            foreach (var dataGridColumn in dataGrid.Columns)
            {
                if (dataGridColumn.MinWidth > 0 && dataGrid.ActualWidth > 0)
                {
                    dataGridColumn.Width = dataGridColumn.MinWidth*dataGrid.ActualWidth/100;
                }
            }
        }
    }
}
