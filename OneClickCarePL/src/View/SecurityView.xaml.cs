/*
 * A content page that MEF creates once and shares, showing the security results of the imported
 * OCCViewModel in a grid. Importing the view model sets its ModelViewType to Security and makes it
 * the DataContext. GetUIView sets that type again each time the page is shown. The host links this
 * page to a parent with SetParent, which GetParent then uses to build a breadcrumb item.
 * NavigateToView only moves to the page after the view model reports itself valid. Column widths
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
    [PartCreationPolicy(CreationPolicy.Shared)]
    [PluginExport("SecurityContentView", "05.01_NavBar_A", null, PluginType.Content,
        "OneClickCare", 10, "OneClickCare", "", "")]
    [Export]
    public partial class SecurityView : Page, IPlugin
    {
        private OCCViewModel _viewModel;
        /// <summary>
        /// Set by MEF after the constructor runs, so GetTitle depends on composition having
        /// finished.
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
                // Sets the type the view model reports before bindings read it through the
                // DataContext.
                _viewModel.ModelViewType = StatusType.Security;
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// MEF supplies the navigation manager through this constructor, and NavigateToView later
        /// uses it.
        /// </summary>
        [ImportingConstructor]
        public SecurityView(INavigationManager navigationManager)
        {
            InitializeComponent();
            _navigationManager = navigationManager;
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            // Sets Security again on every display, replacing whatever type was set earlier on
            // this instance.
            _viewModel.ModelViewType = StatusType.Security;
            return this;
        }

        public string GetTitle()
        {
            return (string) _localizationService.GetLocalizedResource("", "02.00_DynamicTile_3");
        }

        public NavItem GetParent()
        {
            // Without a parent from SetParent this returns null. Reading Value creates the parent
            // plugin if needed, then asks it for its title.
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
            // If the check fails, nothing happens and no navigation takes place.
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
            get { return "05.01_NavBar_A"; }
        }

        public string HelpFilePath
        {
            get { return ""; }
        }

        public int HelpFileIndex
        {
            get { return 20300; }
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Acts on the selected row only and does nothing when none is selected.
            if (DataGrid_Standard.SelectedItem != null)
            {
                _viewModel.ExecuteMoreInfo(DataGrid_Standard.SelectedItem);
            }
        }

        private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Each column's MinWidth is read as a percentage of the grid's width. For example,
            // MinWidth 40 on a 500-wide grid gives a width of 200. Columns with MinWidth 0 are
            // left unchanged.
            var dataGrid = (DataGrid) sender;
            foreach (var dataGridColumn in dataGrid.Columns)
            {
                if (dataGridColumn.MinWidth > 0)
                {
                    dataGridColumn.Width = dataGridColumn.MinWidth*dataGrid.ActualWidth/100;
                }
            }
        }
    }
}
