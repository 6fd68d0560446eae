/*
 * Help-menu entry exported with "-" as its title and no command; it exposes a Separator property,
 * and Initialize only marks it initialized.
 */
#region Using Directives

using System.ComponentModel.Composition;
using System.Windows.Controls;
using System.Windows.Input;
using WelbeLio.App;
using WelbeLio.HelpMenu;

#endregion

namespace NorlaLia.ViewModel.HelpMenu {
    [PartCreationPolicy(CreationPolicy.Shared)]
    [HelpMenuExport("", "-", 70, false)]   
    public class MenuSeparatorViewModel : IHelpMenuItem {
        #region Constructors

        public MenuSeparatorViewModel() {
            // With a null command, choosing this entry runs nothing.
            HelpItemCommand = null;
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
        #endregion
    }
}
