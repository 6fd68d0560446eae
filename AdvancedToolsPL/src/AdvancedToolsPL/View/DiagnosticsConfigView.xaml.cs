/*
 * A settings page registered through ConfigExport. It hands itself to the host as the view and
 * passes save, restore and cancel to the imported view model's ConfigMgr; Restore and Cancel
 * replace ConfigSettings with whatever the manager returns.
 */
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;

namespace AdvancedToolsPL.View
{
	using WelbeLio.Configuration;

	/// <summary>
	/// Interaction logic for DiagnosticsConfigView.xaml
	/// </summary>
	[PartCreationPolicy(CreationPolicy.Shared)]
	[ConfigExport("01.5.8_SubMenuOption_1", "01.5.8_SubMenuOption_1", "AdvancedTools", 80, "", "")]
	public partial class DiagnosticsConfigView : UserControl, IConfig
	{
		AdvancedToolsPL.ViewModel.DiagnosticsConfigVeiwModel _viewModel;

		[Import]
		public AdvancedToolsPL.ViewModel.DiagnosticsConfigVeiwModel ViewModel
		{
			get { return _viewModel; }
			set
			{
				// Setting DataContext here makes the bindings follow the imported view model. The
				// import must happen before Save, Restore or Cancel is called, since each of them
				// dereferences ViewModel.
				_viewModel = value;
				this.DataContext = value;
			}
		}

		public DiagnosticsConfigView()
		{
			InitializeComponent();
		}

		public System.Windows.UIElement GetConfigView()
		{
			return this;
		}

		public void SaveConfigView(System.Windows.Window configurationWindow)
		{
			ViewModel.ConfigMgr.SaveConfigSetting(ViewModel.ConfigSettings);
		}

		public void RestoreConfigView()
		{
			ViewModel.ConfigSettings = ViewModel.ConfigMgr.RestoreConfigSetting();
		}

		public void Cancel()
		{
			ViewModel.ConfigSettings = ViewModel.ConfigMgr.Cancel();
		}

		public string HelpFilePath
		{
			// A null HelpFilePath is returned together with the fixed HelpFileIndex below.
			get { return null; }
		}

		public int HelpFileIndex
		{
			get { return 10201; }
		}

		public bool RequiresAdminPrivileges
		{
			get { return false; }
		}

		public Window ParentWindow
		{
			get;
			set;

		}
	}
}
