/*
 * A window that shows a message set through the Messege property and closes when OK is pressed.
 * Each change to the message is announced through PropertyChanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace AdvancedToolsPL.View
{
	/// <summary>
	/// Interaction logic for DiagnosticMessegeDialog.xaml
	/// </summary>
	public partial class DiagnosticMessegeDialog : Window, INotifyPropertyChanged
	{
		private string _messege;

		public event PropertyChangedEventHandler PropertyChanged;

		public string Messege
		{
			get
			{
				return _messege;
			}
			set
			{
				_messege = value;
				// The event name must stay "Messege" to match the property, or listeners bound by
				// name stop updating.
				if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Messege"));
			}
		}
		public DiagnosticMessegeDialog()
		{
			InitializeComponent();
		}

		private void BtnOkClick(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
