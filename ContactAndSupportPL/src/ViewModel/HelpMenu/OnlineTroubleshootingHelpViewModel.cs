/*
 * A help-menu entry that opens the troubleshooting website and shows itself only when a
 * troubleshooting URL is configured. Visibility is computed off the UI thread in two places: each
 * time IsEnabled is read, and once after the module initializer announces plugin loading. Both end
 * by setting MenuItem.Visibility through the UI dispatcher, so MenuItem must be set before either
 * runs.
 */
using System;
using System.Threading;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using ContactAndSupportAPI;
using WelbeLio.App;
using WelbeLio.HelpMenu;
using WelbeLio.BaseClasses;
using WelbeLio.PubSub;

namespace ContactAndSupportPL.ViewModel.HelpMenu
{
    [PartCreationPolicy(CreationPolicy.Shared)]
	[HelpMenuExport("ContactAndSupport", "01.3.1_MenuOption_4", 40, false)]
    public class OnlineTroubleshootingHelpViewModel : IHelpMenuItem
    {
		[Import]
		IContactAndSupportPelvovanUpdateLinks _vuLinks;

        public OnlineTroubleshootingHelpViewModel()
        {
            // The command exists from construction, but the imported link service is only used
            // when the command executes.
            HelpItemCommand = new DelegateCommand(NavigateToPage);
        }
		#region IHelpMenuItem Implementation
		public System.Windows.Input.ICommand HelpItemCommand { get; set; }

		public bool IsInitialized { get; private set; }

		public MenuItem MenuItem { get; set; }
		public Separator Separator { get; set; }


		public bool IsEnabled
		{
			get
			{
				// The getter always returns false. The real state arrives later as the item's
				// visibility, set by the task started on each read.
				Task.Factory.StartNew(GetMenuItemState); // asynchronous
				return false;
			}
		}	

		private void GetMenuItemState()
		{
			// A null or empty URL collapses the item, so it disappears instead of being shown
			// disabled.
			bool enable = !string.IsNullOrEmpty(_vuLinks.TroubleshootingURL);
			Action action = () => { MenuItem.Visibility = enable ? Visibility.Visible : Visibility.Collapsed; };
			AppCore.UIDispatcher.Invoke(action, System.Windows.Threading.DispatcherPriority.DataBind);
		}

		public void Initialize()
		{
			IsInitialized = true;
			CrossModuleCommunication<PluginLoadXME>.Subscribe(SignalPluginsLoaded);
		}

		// called when all plugins are initialized
		void SignalPluginsLoaded(PluginLoadXME obj)
		{
			// Ignores every message except the module initializer's load event, so the check runs
			// once per such event.
			if (obj.EventTarget == "ModuleInitializer" && obj.InitializedEvent == false && obj.LoadEvent == true)
			{
				Thread thread = new Thread(new ThreadStart(GetMenuItemState));
				thread.IsBackground = true;
				thread.Name = "Get VU MetnuItem";
				thread.Priority = ThreadPriority.Normal;
				thread.Start();
			}
		}

		#endregion IHelpMenuItem Implementation


		private void NavigateToPage()
		{
			_vuLinks.LaunchTroubleshootingWebsite();

		}

    }
}
