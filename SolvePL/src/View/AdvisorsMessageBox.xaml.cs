/*
 * Code-behind for a WPF window that only loads its XAML-defined layout and adds no behaviour of
 * its own.
 */
namespace SolvePL.View
{
    using System.Windows;
    using System.Windows.Controls;
    using SolvePL.ViewModel;

    /// <summary>
    /// Interaction logic for AdvisorsMessageBox.xaml
    /// </summary>
    public partial class AdvisorsMessageBox : Window
    {       
        public AdvisorsMessageBox()
        {
            InitializeComponent();
        }     
    }
}
