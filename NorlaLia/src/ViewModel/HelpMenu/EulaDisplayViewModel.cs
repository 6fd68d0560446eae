/*
 * Help-menu entry exported through HelpMenuExport with the 01.3.1_MenuOption_7 resource key. Its
 * command opens the EULA through EulaViewModel with the Oobe type, and Initialize only marks it
 * initialized.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Eula;
using WelbeLio.HelpMenu;
using WelbeLio.ShowHelp;
using WelbeLio.APIs;

#endregion

namespace NorlaLia.ViewModel.HelpMenu {
    /// <summary>
    /// Shared creation policy, so MEF gives every importer the same instance.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport("", "01.3.1_MenuOption_7", 80, false)]   
    public class EulaDisplayViewModel : IHelpMenuItem {
        #region Constructors

        public EulaDisplayViewModel() {      
            HelpItemCommand = new DelegateCommand(DisplayEula);
        }

        #endregion

        #region Properties

        public ICommand HelpItemCommand { get; set; }

        public bool IsInitialized { get; private set; }

        public MenuItem MenuItem { get; set; } 

        public Separator Separator { get; set; }

        public bool LeadingSeparator { get; set; }

        public bool IsEnabled { get { return true; } }

        #endregion

        #region Methods

        public void Initialize() {
            IsInitialized = true;
        }

        private void DisplayEula() {           
            // A new EulaViewModel is built on every click and left to VerifyEula.
            var eula = new EulaViewModel(EulaType.Oobe, true);
            eula.VerifyEula(false);
        }

        #endregion
    }
}
