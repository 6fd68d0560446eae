using System.Windows;
using System.ComponentModel.Composition;
using WelbeLio.APIs;

namespace AboutPELVOVANHubPL.View
{
    /// <summary>
    /// Interaction logic for AboutPELVOVAN.xaml
    /// </summary>
    public partial class AboutPELVOVAN : Window
    {
        #region Constructors

        /// <summary>
        /// The system information is read once, when the window is built. Opening the window again
        /// queries the machine again.
        /// </summary>
        public AboutPELVOVAN(ISystemInfomation si)
        {
            // This must be assigned before DataContext and InitializeComponent. The property
            // raises no change notification, so a later assignment would not refresh the bindings.
            SysInfoDetails = si.GetSystemInformation();

            // The window is its own binding source, so XAML paths name SysInfoDetails directly.
            this.DataContext = this;

            InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Handles the User's click event on the 'Close' button
        /// </summary>
        /// <param name="sender">An instance of the object that triggered this event</param>
        /// <param name="e">An instance of 'RoutedEventArgs', hold optional custom data</param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        #endregion


        #region Methods

        /// <summary>
        /// Handles the User's click event on the licence hyperlink
        /// </summary>
        /// <param name="sender">An instance of the object that triggered this event</param>
        /// <param name="e">An instance of 'RoutedEventArgs', hold optional custom data</param> 
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Licence lic = new Licence();
            // The owner is the application's main window, not this window. ShowDialog blocks until
            // the licence window closes.
            lic.Owner = Application.Current.MainWindow;
            lic.ShowDialog();
        }
        #endregion

        public WelbeLio.APIs.SystemInfomation SysInfoDetails { get; set; }
    }
}
