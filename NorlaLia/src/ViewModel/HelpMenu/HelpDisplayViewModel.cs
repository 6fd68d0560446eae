/*
 * Help-menu entry exported with the 01.3.1_MenuOption_2 resource key. Its command shows help index
 * 0 through the ILaunchHelp service, and Initialize only marks it initialized.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.HelpMenu;
using WelbeLio.ShowHelp;

#endregion

namespace NorlaLia.ViewModel.HelpMenu {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport("", "01.3.1_MenuOption_2", 10, false)]   
    public class HelpDisplayViewModel : IHelpMenuItem {
        #region Constructors

        public HelpDisplayViewModel() {      
            HelpItemCommand = new DelegateCommand(DisplayHelp);
        }

        #endregion

        #region Properties

        public ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        public MenuItem MenuItem { get; set; } 

        public Separator Separator { get; set; }

        public bool IsEnabled { get { return true; } }

        #endregion

        #region Methods

        public void Initialize() {
            IsInitialized = true;
        }

        private void DisplayHelp() {
            // The service is fetched from the application service on each click rather than
            // imported by MEF.
            ILaunchHelp launchHelpService = AppCore.ApplicationService.GetInstanceOf<ILaunchHelp>();
            launchHelpService.ShowHelp(0);
        }

        #endregion
    }
}
