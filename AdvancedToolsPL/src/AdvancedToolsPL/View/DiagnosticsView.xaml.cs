using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeLio.Plugins;
using AdvancedToolsPL.ViewModel;
using MiteVel.Common.Controls;
using AdvancedToolsAPI;
using WelbeLio;
using WelbeLio.BaseClasses;

using WelbeLio.Localization;

namespace AdvancedToolsPL.View
{
	using AdvancedToolsPL.ViewModel;

	[PluginExport("DiagnosticsView", "02.00_MenuItem_8", "8.H_HubAreaTitle_2a", PluginType.View, "AdvancedToolsHub", 10, "ADVANCED_TOOLS","","")]
	[Export]
	[PartCreationPolicy(CreationPolicy.Shared)]
	/// <summary>
	/// Interaction logic for DiagnosticsView.xaml
	/// </summary>
	public partial class DiagnosticsView : System.Windows.Controls.Page, IPlugin
	{
		#region Private Attributes
		/// <summary>
		/// Set through SetParent; until then GetParent returns null.
		/// </summary>
		Lazy<IPlugin, IPluginMetadata> _parentPlugin;

		[Import]
		private INavigationManager _navigationManager = null;

		private DiagnosticsViewModel _viewModel;

		[Import]
		private ILocalizationService _localizationService;

		PlugInFilter _filter;
		#endregion

		#region Public Attributes
		/// <summary>
		/// The setter also makes the imported view model the page's DataContext.
		/// </summary>
		[Import]
		private DiagnosticsViewModel ViewModel
		{
			get { return _viewModel; }
			set { _viewModel = value; DataContext = value; }
		}
		#endregion

		/// <summary>
		/// True only between construction and the first SetData call.
		/// </summary>
		private bool _viewInitialized = false;  //(temp fix) variable to prevent call of RefreshDetectedDiags.  

		#region Constructor
		[ImportingConstructor]
		public DiagnosticsView(ILocalizationService localizationService)
		{
			InitializeComponent();

			_viewInitialized = true; 

			IsVisibleChanged += VisibleChanged;

		}

		/// <summary>
		/// Each time the page becomes visible, a fresh PlugInFilter replaces the previous one.
		/// </summary>
		void VisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if ((bool)e.NewValue)
			{
				_filter = new PlugInFilter();
				_filter.ButtonCommandHandler = null;
				// This uses the field import, not the constructor argument; MEF sets field imports
				// after construction, so this handler relies on running later.
				_filter.PluginTitle = (string)_localizationService.GetLocalizedResource("", "08.10_PageTitle_C");

			}
		}

		#endregion

		#region IPlugin Methods
		/// <summary>
		/// Get the UIElement view
		/// </summary>
		/// <returns></returns>
		public UIElement GetUIView()
		{
			return this;
		}

		/// <summary>
		/// Title for the view, which is display in the breadcrumb bar
		/// <summary>
		public string GetTitle()
		{
			return (string)_localizationService.GetLocalizedResource("", "8.H_HubAreaTitle_2a");
		}

		/// <summary>
		/// Get the parent of the current view
		/// </summary>
		/// <returns></returns>
		public NavItem GetParent()
		{
			if(_parentPlugin != null)
			{
				// The parent's title is read again on every call.
				return new NavItem() { ViewTitle = _parentPlugin.Value.GetTitle(), Parent = null, ParentPlugin = _parentPlugin };
			}
			return null;
		}

		public void SetParent(Lazy<IPlugin, IPluginMetadata> plugin)
		{
			_parentPlugin = plugin;
		}

		/// <summary>
		/// called right after the navigation to the view.
		/// sets the state and hub.
		/// </summary>
		/// <param name="data"></param>
		public void SetData(object data)
		{
			// The first SetData after construction only clears the flag. Every later call
			// refreshes the list with RefreshDetectedDiags(false). The data argument is never
			// read.
			if (!_viewInitialized)  //(temp fix) This call made only during navigation, object data is not used 
			{
				_viewModel.RefreshDetectedDiags(false);
			}
			else
			{
				//still same page. ignore.
				_viewInitialized = false; //(temp fix) reset flag
			}
		}

		/// <summary>
		/// Navigates to the view. 
		/// </summary>
		public void NavigateToView()
		{
			_navigationManager.NavigateTo(this, null);
		}

		/// <summary>
		/// Gets the State configuration required by the plugin
		/// <summary>
		public ShellState RequestedSize
		{
			get { return ShellState.MainView; }
		}

		/// <summary>
		/// Gets the Key to Identify the Hub
		/// </summary>
		public string HubKey
		{
			get { return "02.00_MenuItem_8"; }
		}

		/// <summary>
		/// File Path of the help file
		/// </summary>
		public string HelpFilePath
		{
			get { return ""; }

		}

		/// <summary>
		/// Page within the file to navigate to
		/// </summary>
		public int HelpFileIndex
		{
			get { return 60100; }
		}

		public bool SwitchPluginOnCreateBreadcrumb
		{
			get { return true; }
		}

		#endregion IPlugin Methods


		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// SelectedItem is null when no row is selected; it is passed to ExecuteDiagAction as
			// is.
			Diagnostics selected_Diag = DataGrid_Standard.SelectedItem as Diagnostics;
			this.ViewModel.ExecuteDiagAction(selected_Diag);
		}

		private void AdvancedButton_Click(object sender, RoutedEventArgs e)
		{
			// Same as Button_Click, but for the advanced grid.
			Diagnostics selected_Diag = DataGrid_Standard_Advanced.SelectedItem as Diagnostics;
			this.ViewModel.ExecuteDiagAction(selected_Diag);
		}
	}
}
