/*
 * A window that shows a test's progress percentage and a message through two bindable string
 * properties, and lets the user cancel. The cancel button asks for a Yes/No confirmation, and only
 * a Yes answer raises Cancel so that the window's owner can stop the work.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AdvancedToolsPL.View
{
    /// <summary>
    /// Interaction logic for HddDiagProgress.xaml
    /// </summary>
    public partial class HddDiagProgress : Window, INotifyPropertyChanged
    {
        private string _progressValue;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value has not
        /// changed. The name passed in the event must match the property name exactly, or bindings
        /// to it will not refresh.
        /// </summary>
        public string ProgressPercent
        {
            get { return _progressValue; }
            set
            {
                this._progressValue = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ProgressPercent"));
            }
        }

        private string _messege;
        /// <summary>
        /// The string "Messege" in the event must keep this property's spelling so that bindings
        /// pick up the change.
        /// </summary>
        public string Messege
        {
            get { return _messege; }
            set
            {
                this._messege = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("Messege"));
            }
        }

        public HddDiagProgress()
        {
            InitializeComponent();
        }
        public delegate void CancelByUserEventHandler();
        /// <summary>
        /// Cancel is raised with no arguments and only after the user confirms. Subscribers are not
        /// called when the user answers No.
        /// </summary>
        public event CancelByUserEventHandler Cancel;
        public event PropertyChangedEventHandler PropertyChanged;

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you would like to cancel?", "Cancel Test", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                if (this.Cancel != null)
                {
                    this.Cancel();
                }
            }
        }
    }
}
