/*
 * A single shared dialog bound to the troubleshooter view model, which hides instead of closing so
 * the same instance can be shown again. Both the window close and its button release the caller's
 * lock through ISolve and then hide the window.
 */
namespace SolvePL.View
{
    using System.Windows;
    using System.Windows.Controls;
    using SolvePL.ViewModel;
    using System.ComponentModel.Composition;
    using SolveAPI;
    using WelbeLio.Localization;

    /// <summary>
    /// Interaction logic for ExternalSupportDialog.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]    
    public partial class ExternalSupportDialog : Window
    {
        private TroubleshootersBaseViewModel _viewModel;
        [Import(typeof(SolveAPI.ISolve))]
        private SolveAPI.ISolve _solve;

        #region Constructor

        /// <summary>
        /// The Constructor
        /// </summary>
        [ImportingConstructor]
        public ExternalSupportDialog(WelbeLio.Localization.ILocalizationService localizationService)
        {
            InitializeComponent();
            this.ResizeMode = ResizeMode.NoResize;
        }

        #endregion

        #region Properties
        /// <summary>
        /// The import setter makes the view model the DataContext, so the dialog's XAML bindings
        /// resolve against it.
        /// </summary>
        [Import]
        private TroubleshootersBaseViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                DataContext = value;
            }
        }
        #endregion

        #region Event Handlers

        void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the shared instance usable; ShowDTDWindow calls Close on it for
            // "NotListed_Close", which ends up here.
            e.Cancel = true;
            _solve.ReleaseMyLock();
            this.Hide();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            _solve.ReleaseMyLock();
            this.Hide();
        }   

        #endregion
    }
}
