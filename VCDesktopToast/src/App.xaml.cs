/*
 * On startup, shows pending toasts through a ToastManager before base WPF startup; DisplayToast
 * may exit the process first.
 */
using System.Windows;

namespace VCDesktopToast
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            ToastManager test = new ToastManager();
            test.DisplayToast();
            base.OnStartup(e);
        }
    }
}
