/*
 * Tray main window that MEF exports as a single shared instance; its bindings resolve only after
 * SetDataContext supplies the MainWindowViewModel.
 */
using System.Windows;
using System.ComponentModel.Composition;
using VCSystemTray.ViewModel;

namespace VCSystemTray.View
{
    /// <summary>
    /// Interaction logic for NotifyMainWindow.xaml
    /// </summary>
    [Export]
    [PartCreationPolicy ( CreationPolicy.Shared )]
    public partial class NotifyMainWindow : Window
    {
        public NotifyMainWindow ( )
        {
            InitializeComponent ( );
        }

        public void SetDataContext ( MainWindowViewModel model )
        {
            DataContext = model;
        }
    }
}
