/*
 * A WPF page, exported through MEF as a shared plugin, that shows the dgHistory and dgSoftware
 * grids bound to an imported HistoryViewModel. Column sorting in both grids is taken over and
 * handed to the view model. Hyperlink clicks read the selected dgHistory row as SoftwareData and
 * forward it to a matching view model action. System Restore entries first ask for confirmation in
 * a task dialog, and report entries open a separate window. The IPlugin members supply the page
 * itself, its localized title and a breadcrumb parent, and column widths are recomputed as
 * percentages whenever a grid is resized.
 */
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using MiteVel.Common.Controls;
using WelbeLio;
using WelbeLio.APIs;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.BaseClasses;

namespace HistoryPL.View
{
    [Export(typeof(HistoryView)),
    PartCreationPolicy(CreationPolicy.Shared),
    PluginExport("HistoryView", "02.00_MenuItem_8", "08.00_NavBar_A",
         PluginType.Full, "AdvancedTools", 10, "ADVANCED_TOOLS", "", "")]
    /// <summary>
    /// Interaction logic for HistoryView.xaml
    /// </summary>
    public partial class HistoryView : Page, IPlugin
    {
        /// <summary>
        /// Set only through IPlugin.SetParent; while it is null, GetParent returns no breadcrumb
        /// parent.
        /// </summary>
        Lazy<IPlugin, IPluginMetadata> _parentPlugin;
        readonly INavigationManager _navigationManager;
        private HistoryPL.ViewModel.HistoryViewModel _viewModel;
        [Import]
        private WelbeLio.Localization.ILocalizationService _localizationService;
        [Import]
        public HistoryPL.ViewModel.HistoryViewModel ViewModel
        { 
            // Every read calls DeleteTempItemFromHistory before returning, so each sort and
            // hyperlink handler triggers it too. The import must already have set _viewModel.
            get
            {
                _viewModel.DeleteTempItemFromHistory();
                return _viewModel;
            }

            set
            {
                // The view model also becomes the page's DataContext, so the XAML bindings follow
                // whichever instance was imported.
                _viewModel = value;
                this.DataContext = _viewModel;
            }
        }

        private bool _viewInitialized = false;
        /// <summary>
        /// Holds the dialog built by RestoreTaskDialog so that the Yes and No button handlers can
        /// close it with their result.
        /// </summary>
        private Microsoft.WindowsAPICodePack.Dialogs.TaskDialog _taskDialog;
        public bool ViewInitialized
        {
            get { return _viewInitialized; }
        }

        [ImportingConstructor]
        public HistoryView(INavigationManager navigationManager)
        {
            InitializeComponent();
            // Set immediately after InitializeComponent, so ViewInitialized is true for any
            // constructed page.
            _viewInitialized = true;
            // Store the shell's navigation and lookup services so we can use them later
            _navigationManager = navigationManager;
            // Both grids share one sorting handler, so sorting either grid goes through the same
            // view model sort.
            dgHistory.Sorting += dgHistory_Sorting;
            dgSoftware.Sorting += dgHistory_Sorting;
        }

        void dgHistory_Sorting(object sender, DataGridSortingEventArgs e)
        {
            // Marking the event handled stops the DataGrid's built-in sort, so the only ordering
            // is the one the view model applies.
            e.Handled = true;
            // The current display arrays are reset before the column sort is applied, and this
            // call order is kept on every sort.
            ViewModel.ResetCurrentDisplayArrays();
            var dataGridSortingEventArgsColumn = e.Column;
            ViewModel.ApplyColumnSort(ref dataGridSortingEventArgsColumn);

        }

        # region Plug-in interface

        UIElement IPlugin.GetUIView()
        {
            return this;
        }

        string IPlugin.GetTitle()
        {
            // The title resource is looked up with an empty resource group name, unlike the dialog
            // strings, which use "HistoryPL".
            return _localizationService.GetLocalizedResource<string>(string.Empty, "08.00_PageTitle_C");
        }

        NavItem IPlugin.GetParent()
        {
            // The breadcrumb parent carries the parent plugin's own title and has no further
            // parent above it.
            if (_parentPlugin != null)
                return new NavItem
                {
                    ViewTitle = _parentPlugin.Value.GetTitle(),
                    Parent = null,
                    ParentPlugin = _parentPlugin
                };

            return null;
        }

        void IPlugin.SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
        {
            _parentPlugin = plugin;
        }

        void IPlugin.SetData(object data)
        {
        }

        void IPlugin.NavigateToView()
        {
            _navigationManager.NavigateTo(this, null);
        }
        
        WelbeLio.BaseClasses.ShellState IPlugin.RequestedSize
        {
            get { return WelbeLio.BaseClasses.ShellState.Small; }
        }
        
        string IPlugin.HubKey
        {
            // The same key appears as the menu item key in the PluginExport attribute above.
            get { return "02.00_MenuItem_8"; }
        }

        public string HelpFilePath { get { return ""; } }
        public int HelpFileIndex { get { return 60300; } }
        public bool SwitchPluginOnCreateBreadcrumb { get { return true; } }

        #endregion

        #region VAIO Care 10 New Code
        private void HyperlinkMore_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("HyperlinkMore_Click index: " + dgHistory.SelectedIndex.ToString());
            // SelectedItem is null when no row is selected or when the row is not SoftwareData,
            // and both cases are ignored below.
            SoftwareData _item = dgHistory.SelectedItem as SoftwareData;

            if (_item != null)
                ViewModel.PerformMoreAction(_item);
        }
        private void HyperlinkFewer_Click(object sender, RoutedEventArgs e)
        {
            Trace.WriteLine("HyperlinkFewer_Click index: " + dgHistory.SelectedIndex.ToString());
            SoftwareData _item = dgHistory.SelectedItem as SoftwareData;

            if (_item != null)
                ViewModel.PerformFewerAction(_item);
        }
        private void SwitchViewHyperlink_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.ToggleFullHistoryView();
        }
        private void HyperlinkDelete_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens when no row is selected.
            SoftwareData _item = dgHistory.SelectedItem as SoftwareData;
            if (_item != null)
                ViewModel.PerformThirdLinkAction(_item);
        }
        private void HyperlinkExport_Click(object sender, RoutedEventArgs e)
        {
            SoftwareData _item = dgHistory.SelectedItem as SoftwareData;
            if (_item != null)
                ViewModel.PerformSecondLinkAction(_item);
        }
        void btnYes_Click(object sender, EventArgs e)
        {
            // Guarded because these handlers only have a dialog to close while RestoreTaskDialog
            // has one open.
            if (_taskDialog != null)
            {
                _taskDialog.Close(TaskDialogResult.Yes);
            }
        }
        void btnNo_Click(object sender, EventArgs e)
        {
            if (_taskDialog != null)
            {
                _taskDialog.Close(TaskDialogResult.No);
            }
        }
        private TaskDialogResult RestoreTaskDialog()
        {
            _taskDialog = new TaskDialog();
            // The dialog is owned by the application's main window, so CenterOwner below centres
            // it on that window.
            _taskDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;
            _taskDialog.Cancelable = true;
            TaskDialogButton yesBtn = new TaskDialogButton("btnYes", _localizationService.GetLocalizedResource<string>("HistoryPL", "08.02_Button_2"));
            yesBtn.Click += new EventHandler(btnYes_Click);
            yesBtn.Default = true;
            // Yes is the default button and shows the elevation shield icon.
            yesBtn.ShowElevationIcon = true;
            _taskDialog.Controls.Add(yesBtn);
            TaskDialogButton noBtn = new TaskDialogButton("btnNo", _localizationService.GetLocalizedResource<string>("HistoryPL", "08.02_Button_3"));
            noBtn.Click+= new EventHandler(btnNo_Click);
            _taskDialog.Controls.Add(noBtn);

            _taskDialog.InstructionText = string.Empty;
            _taskDialog.Caption = "VAIO Care";
            _taskDialog.Icon = TaskDialogStandardIcon.Information;
            _taskDialog.Text = _localizationService.GetLocalizedResource<string>("HistoryPL", "08.02_Message_1");
            _taskDialog.StartupLocation = TaskDialogStartupLocation.CenterOwner;
            // Show blocks until the dialog closes and returns the result passed to Close by a
            // button handler, or a cancel result when the user dismisses it.
            return _taskDialog.Show();
        }
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Performs an action that matches the command string
            SoftwareData _item = dgHistory.SelectedItem as SoftwareData;

            if (_item == null)
                return;

            switch (_item.Category)
            {
                case HistoryCategory.SystemRestore:
                    // Any answer other than Yes, including cancelling, leaves without running the
                    // link action.
                    if (RestoreTaskDialog() != TaskDialogResult.Yes)
                        return;
                    
                    break;
                case HistoryCategory.DalvetiaReport:
                    // The report window is opened without waiting for it to close.
                    var reportViewerWindow = new ReportViewerWindow(_item);
                    reportViewerWindow.Show();
                    break;
                case HistoryCategory.LinkActionUrl:
                    break;
            }

            // Report entries are handled only by their window. Every other category goes to
            // PerformLinkAction: confirmed System Restore entries, LinkActionUrl entries and any
            // category not listed in the switch.
            if (_item.Category != HistoryCategory.DalvetiaReport)
                ViewModel.PerformLinkAction(_item);

        }

        #endregion

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Selects the first row on load so that the hyperlink handlers have a selected item to
            // act on.
            dgHistory.SelectedIndex = 0;
        }

        private void DataGrid_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DataGrid _dg = (DataGrid)sender;

            foreach (DataGridColumn column in _dg.Columns)
            {
                // Columns with a zero MinWidth keep their own width. For the others, MinWidth is
                // read as a percentage of the usable width: at ActualWidth 508 and MinWidth 25,
                // the width is 25 × 500 / 100 = 125.
                if (column.MinWidth > 0)
                {
                    // 8 stands for DataGrid left and right margin (4) and scroll bar width (4)
                    column.Width = (column.MinWidth * (_dg.ActualWidth - 8)) / 100d;
                }
            }
        }
    }
}
