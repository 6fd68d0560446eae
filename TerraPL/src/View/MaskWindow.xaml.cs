/*
 * Shows a borderless, non-resizable window laid exactly over the application's main window, with
 * an outer rectangle covering the whole window and an inner rectangle that SetMaskWindow places
 * from an area given by the caller. While this window has focus, Alt+F4 shuts down the whole
 * application instead of closing only this window.
 */
using System.Windows;
using System.Windows.Input;
using WelbeLio.App;
using TerraPL.View.Util;

namespace TerraPL.View
{
    /// <summary>
    /// Interaction logic for MaskWindow.xaml
    /// </summary>
    public partial class MaskWindow : Window
    {
        /// <summary>
        /// Set when an Alt key is pressed and cleared when it is released, so F4 without Alt held
        /// is ignored.
        /// </summary>
        bool _altDown = false;
        public MaskWindow()
        {
            InitializeComponent();
            this.WindowState = WindowState.Normal;
            this.WindowStyle = WindowStyle.None;
            this.ResizeMode = ResizeMode.NoResize;
            // Position and size are copied from the main window only here and in SetMaskWindow, so
            // a later move of the main window is not followed until SetMaskWindow runs.
            this.Left = Application.Current.MainWindow.Left;
            this.Top = Application.Current.MainWindow.Top;
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;

            this.OuterMaskRect.Rect = new Rect(0, 0,
                                               Application.Current.MainWindow.Width,
                                               Application.Current.MainWindow.Height);
        }

        private void Window_PreviewKeyDown(object sender, KeyEventArgs e)
        {

            // While Alt is held WPF reports keys as Key.System, so the pressed key is read from
            // SystemKey rather than Key.
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                _altDown = true;
            }
            else if (e.SystemKey == Key.F4 && _altDown == true)
            {
                // Marking the event handled stops the default Alt+F4 close of this window before
                // the application is shut down.
                e.Handled = true;
                Application.Current.Shutdown();
            }

        }

        private void Window_PreviewKeyUp(object sender, KeyEventArgs e)
        {
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                _altDown = false;
            }
        }

        public void SetMaskWindow(Rect rect)
        {
              double horzPixelRatio = 1, vertPixelRatio = 1;
            Utilities.GetDeviceCaps(ref horzPixelRatio, ref vertPixelRatio);

            this.Left = Application.Current.MainWindow.Left;
            this.Top = Application.Current.MainWindow.Top;
            this.Width = Application.Current.MainWindow.Width;
            this.Height = Application.Current.MainWindow.Height;
            // The area is converted to window-local coordinates by subtracting the main window's
            // origin: with the main window at Left 100 and rect.X 350, the inner rectangle starts
            // at X 250.
            this.InerMaskRect.Rect = new Rect(rect.X - Application.Current.MainWindow.Left,
                                              rect.Y - Application.Current.MainWindow.Top,
                                              rect.Width,
                                              rect.Height);
            this.OuterMaskRect.Rect = new Rect(0, 0,
                                               Application.Current.MainWindow.Width,
                                               Application.Current.MainWindow.Height);

        }
    }
}
