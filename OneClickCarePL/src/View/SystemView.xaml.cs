/*
 * A content page showing the system results of the imported OCCViewModel in a grid. Its export
 * name and hub key come from shared constants. Importing the view model sets its ModelViewType to
 * System and makes it the DataContext. GetUIView sets that type again each time the page is shown.
 * SetParent stores the parent that GetParent turns into a breadcrumb item. NavigateToView only
 * moves to the page after the view model reports itself valid. Column widths are scaled on resize
 * as percentages of the grid's width.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using OneClickCarePL.Resources;
using OneClickCarePL.ViewModel;
using WelbeLio;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace OneClickCarePL.View
{
    [PluginExport(ContentPluginName.System, HubNameResourceDictionary.SystemSummary, null, PluginType.Content,
        "OneClickCare", 10, "OneClickCare", null, null)]
    [Export]
    public partial class SystemView : Page, IPlugin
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
                _viewModel.ModelViewType = StatusType.System;
                DataContext = _viewModel;
            }
        }

        /// <summary>
        /// MEF supplies the navigation manager through this constructor, and NavigateToView later
        /// uses it.
        /// </summary>
        [ImportingConstructor]
        public SystemView(INavigationManager navigationManager)
        {
            InitializeComponent();
            _navigationManager = navigationManager;
        }

        #region IPlugin Members

        public UIElement GetUIView()
        {
            // Sets System again on every display, replacing whatever type was set earlier on this
            // instance.
            _viewModel.ModelViewType = StatusType.System;
            return this;
        }

        public string GetTitle()
        {
            return (string) _localizationService.GetLocalizedResource("", "02.00_DynamicTile_1");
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
            // Uses the same constant as the export attribute, so the hub named in the export and
            // the hub reported here stay the same.
            get { return HubNameResourceDictionary.SystemSummary; }
        }

        public string HelpFilePath
        {
            // Unlike the performance and security pages, this page names a help file, taken from
            // the resource dictionary.
            get { return HelpFileResourceDictionary.CHMFILE; }
        }

        public int HelpFileIndex
        {
            get { return 20100; } //OCC Health
        }

        public bool SwitchPluginOnCreateBreadcrumb
        {
            get { return true; }
        }

        #endregion

        private void Hyperlink_MoreInfoClick(object sender, RoutedEventArgs e)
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
            // MinWidth 30 on a 600-wide grid gives a width of 180. Columns with MinWidth 0 are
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
