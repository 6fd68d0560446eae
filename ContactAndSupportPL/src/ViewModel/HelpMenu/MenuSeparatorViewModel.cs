/*
 * Shows or hides a help-menu separator according to whether any support links are configured.
 * Initialize subscribes to plugin-load messages. When the module initializer reports loading, a
 * background thread reads the link URLs and sets the separator's visibility through the UI
 * dispatcher. Separator has to be assigned before that message arrives.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using ContactAndSupportAPI;
using WelbeLio.App;
using WelbeLio.HelpMenu;
using WelbeLio.PubSub;

namespace ContactAndSupportPL.ViewModel.HelpMenu
{
    [PartCreationPolicy(CreationPolicy.Shared)]
	[HelpMenuExport("", "-", 30, false)]
    public class MenuSeparatorViewModel : IHelpMenuItem
    {
		[Import]
		IContactAndSupportPelvovanUpdateLinks _vuLinks;

        public MenuSeparatorViewModel()
        {
            HelpItemCommand = null;
        }

		#region IHelpMenuItem Implementation
		public System.Windows.Input.ICommand HelpItemCommand { get; set; }

		public bool IsInitialized { get; private set; }
		public bool IsEnabled { get { return true; } }
        public bool LeadingSeparator { get; set; }

		public MenuItem MenuItem { get; set; }		
		public Separator Separator { get; set; }

		private void GetMenuItemState()
		{
            // Visible when a troubleshooting URL exists or either support URL is non-empty. For
            // example, with only SupportWebsiteURL set the result is true; with all three null or
            // empty it is false.
            bool enable = 
                (!(string.IsNullOrEmpty(_vuLinks.SupportByProductURL) && string.IsNullOrEmpty(_vuLinks.SupportWebsiteURL))) 
                || !String.IsNullOrEmpty(_vuLinks.TroubleshootingURL);

			Action action = () => { Separator.Visibility = enable ? Visibility.Visible : Visibility.Collapsed; };
			// WPF elements may only be changed on their UI thread, so the change is marshalled
			// there. Invoke blocks this worker thread until the change is applied.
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
			// Only the module initializer's load message starts the check; every other message is
			// ignored.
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



    }
}
