/*
 * A help-menu entry that launches the manual through the shared contact-and-support view model. It
 * has a command only when the view model holds a manual contact. When the "contactsinfoloaded"
 * message arrives on the UI thread, it rebuilds that command and then publishes
 * "VAIOManualMenuLoaded" so listeners can refresh the menu. IsEnabled also requires the manual
 * contact's ImagePath file to exist on disk.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.HelpMenu;
using WelbeLio.PubSub;

namespace ContactAndSupportPL.ViewModel.HelpMenu
{
	[PartCreationPolicy(CreationPolicy.Shared)]
	[HelpMenuExport("ContactAndSupport", "01.3.1_MenuOption_3", 20, true)]
	public class VaioManualViewModel : IHelpMenuItem
	{

		private ContactAndSupportViewModel _viewModel;
		static bool _getInfo = false;

		[ImportingConstructor]
		public VaioManualViewModel(ContactAndSupportViewModel viewModel)
		{
			_viewModel = viewModel;
			// Contacts may not be loaded yet, so the command can start as null and is set again
			// when the load message arrives.
			HelpItemCommand = (_viewModel.MyVAIOManualContact != null) ? new DelegateCommand(LaunchManual) : null;

            // The subscription is made here, independent of Initialize, and the handler runs on
            // the UI thread.
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(LoadCompletedContactsInfo, DispatchThread.UIThread);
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
				// The file system is checked on every read. A missing contact, or a path with no
				// file, gives false.
				if (_viewModel.MyVAIOManualContact != null && System.IO.File.Exists(_viewModel.MyVAIOManualContact.ImagePath))
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}	

		public void Initialize()
		{
			IsInitialized = true;
		}


        #endregion IHelpMenuItem Implementation

        private void LaunchManual()
        {
            _viewModel.LaunchManual();
        }

		/// <summary>
		/// Method called to handle the completed LoadContactsInfoXME event: refreshes the menu command and announces that the manual menu is loaded.
		/// </summary>
		/// <param name="xme">xme event info</param>


		void LoadCompletedContactsInfo(LoadContactsInfoParametersXME xme)
		{
			// This filter also makes the handler ignore the "VAIOManualMenuLoaded" message it
			// publishes itself, even though the message type is the same.
			if (xme.EventTarget.Equals("contactsinfoloaded"))
			{
				HelpItemCommand = (_viewModel.MyVAIOManualContact != null) ? new DelegateCommand(LaunchManual) : null;
				// Clears the flag that Initialize sets, so IsInitialized is false after each
				// reload until Initialize runs again.
				IsInitialized = false;
				var xme1 = new LoadContactsInfoParametersXME()
				{
					EventTarget = "VAIOManualMenuLoaded",
				};
				CrossModuleCommunication<LoadContactsInfoParametersXME>.Publish(xme1);
			}
		}
	}

}
