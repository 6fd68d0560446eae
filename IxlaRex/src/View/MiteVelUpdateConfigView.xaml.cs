using System.Windows;
using System.Windows.Controls;
using WelbeLio.Configuration;
using System.ComponentModel.Composition;
using IxlaRex.ViewModel;
using WelbeLio.Logger;
using WelbeLio.App;


namespace IxlaRex.View
{
    /// <summary>
    /// View which defines the UI of the configuration window where 
    /// configuration properties from other plugins will be displayed 
    /// </summary>
    [WelbeLio.Configuration.ConfigExport("01.5.0_MenuOption_1", "01.5.0_MenuOption_1", "MiteVelUpdate", 10, "", "")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class MiteVelUpdateConfigView : UserControl, IConfig
    {
        #region Local variables

        private MiteVelUpdateConfigViewModel _viewModel;        

        #endregion		

        #region Constructor/Destructor & constructors

        /// <summary>
        /// constructor
        /// </summary>
        public MiteVelUpdateConfigView()
        {
            InitializeComponent();
        }

        #endregion

        #region IConfig Members
        /// <summary>
        /// To get the ViewModel object
        /// </summary>
        [Import]
        public MiteVelUpdateConfigViewModel ViewModel
        {
            get { return this._viewModel; }
            set
            {
                // The back-reference is needed by the view model to find ParentWindow for its
                // dialogs.
                this._viewModel = value;
                this._viewModel.ConfigView = this;
                //Data binding with view model object
                this.DataContext = value;    
                
           }
            
        }

        /// <summary>
        /// To get the Config View
        /// </summary>
        /// <returns>The config view</returns>
        public UIElement GetConfigView()
        {    
            _viewModel.ConfigSettings = _viewModel._configSettingMgr.GetConfigSetting();
           
            return this;
        }

        /// <summary>
        /// To save the config view
        /// </summary>
        public void SaveConfigView(Window configurationWindow)
        {
            // Saves whatever object the view model holds now, including one set by Restore or
            // Cancel.
            _viewModel._configSettingMgr.SaveConfigSetting(this._viewModel.ConfigSettings);
        }

        /// <summary>
        /// To restore the config view
        /// </summary>
        public void RestoreConfigView()
        {
            // Assigning through the property raises PropertyChanged so the bound controls refresh.
            this._viewModel.ConfigSettings = this._viewModel._configSettingMgr.RestoreConfigSetting();
        }
         /// <summary>
         /// Cancel the configuration dialog
         /// </summary>
        public void Cancel()
        {
            // The settings returned by the manager replace the edited ones, again through the
            // notifying property.
            this._viewModel.ConfigSettings = this._viewModel._configSettingMgr.Cancel();
        }
        /// <summary>
        /// To get the Help file path
        /// </summary>
        public string HelpFilePath
        {
            get
            {
                return "";
            }
        }
         /// <summary>
        /// to get the file index to help
        /// </summary>
        public int HelpFileIndex
        {
            get
            {
                return 10212;
            }
        }

        /// <summary>
        /// Whether admin privileges are required
        /// </summary>
        public bool RequiresAdminPrivileges
        {
            get
            {
                // Returns false, so the page does not ask for admin privileges.
                return false;
            }
        }

        /// <summary>
        /// Parent window handle
        /// </summary>
        public Window ParentWindow
        {
            // Set by the host and read by the view model as the dialog owner. A null value falls
            // back to the main window.
            get;
            set;
        }

        #endregion
    }
}
