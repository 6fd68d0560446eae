/*
 * Code-behind for a filter control that starts with its list/grid toggle hidden, collapses the
 * description text once loaded if it is still empty, and exposes the toggle checkbox to callers.
 */
using System.Windows;
using System.Windows.Controls;

namespace OneClickCarePL.Control
{
	/// <summary>
	/// Interaction logic for FilterControl.xaml
	/// </summary>
    public partial class FilterControl : UserControl
    {
        public FilterControl()
        {
            InitializeComponent();
            this.FilterListGridButton.Visibility = Visibility.Hidden;
            this.Loaded += new RoutedEventHandler(FilterControl_Loaded);
        }

        private void FilterControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Checked on Loaded, after bindings have had a chance to fill the text; Collapsed
            // frees its layout space, unlike the Hidden used for the toggle.
            if (this.FilterPluginDescriptionText.Text.Length == 0)
            {
                this.FilterPluginDescriptionText.Visibility = Visibility.Collapsed;
            }
        }

        public CheckBox ListGridButton
        {
            get { return this.FilterListGridButton; }
        }
	}
}
