using System;
using System.Windows;
using System.Windows.Controls;

namespace PremiumToolsPL.Controls
{
    /// <summary>
    /// All reusable Filter controls should derive from this (like it already does) and 
    /// then add any individual UI they want in their own xaml. You should see
    /// that the look and feel stays the same for almost all FilterControls.
    /// </summary>

    public partial class FilterControl : System.Windows.Controls.UserControl
    {

        /// <summary>
        /// Plain registration with no metadata, so the default is null.
        /// </summary>
        public static readonly DependencyProperty OptionalButtonProperty =
       DependencyProperty.Register("OptionalButton", typeof(Button), typeof(FilterControl));

        public System.Windows.Controls.Button OptionalButton
        {
            get { return (System.Windows.Controls.Button)GetValue(OptionalButtonProperty); }
            set { SetValue(OptionalButtonProperty, value); }
        }

        public System.Windows.Controls.CheckBox ListGridButton
        {
            get { return FilterListGridButton; }
        }

        /// <summary>
        /// Registered as bool with a default of true, while the wrapper below exposes it as a string;
        /// the wrapper converts between the two types.
        /// </summary>
        public static readonly DependencyProperty ShowSonyContentControlProperty =
            DependencyProperty.Register("ShowSonyContentControl",
            typeof(bool), typeof(FilterControl),
            new System.Windows.UIPropertyMetadata(true));

        public string ShowSonyContentControl
        {
            get { return Convert.ToString(GetValue(ShowSonyContentControlProperty)); }
            set { SetValue(ShowSonyContentControlProperty, Convert.ToBoolean(value)); }
        }

        public FilterControl()
        {
            InitializeComponent();
            // Hidden rather than collapsed, so the title row keeps its layout space.
            FilterListGridButton.Visibility = Visibility.Hidden;
            
            this.Loaded += new RoutedEventHandler(FilterControl_Loaded);
        }

        /// <summary>
        /// Runs once on load; text set later does not bring the description back.
        /// </summary>
        void FilterControl_Loaded(Object sender, RoutedEventArgs e)
        {
            if (FilterPluginDescriptionText.Text.Length == 0)
                FilterPluginDescriptionText.Visibility = Visibility.Collapsed;
        }
    }
}
