/*
 * Places a WPF window at the bottom-right of the primary screen's working area. Screen values from
 * Windows Forms are first scaled by 96 over the screen DPI. The static helpers do that scaling,
 * and SetNotifcationWindow applies them to the screen bounds and working area before it measures
 * the window and sets Top and Left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Forms;

namespace VCSystemTray
{
    class LayoutHelper
    {
        private System.Drawing.Rectangle _bounds;
        private Window _mainWindow;
        private System.Drawing.Rectangle _workingArea;

        public static System.Drawing.Size ToPixelSize(double width, double height)
        {
            System.Drawing.Size sz = new System.Drawing.Size();
            using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromHwnd(IntPtr.Zero))
            {
                // At 144 DPI a width of 1920 becomes 1920 * 96 / 144 = 1280, and the cast drops
                // any fraction.
                int w = (int)(width * 96.0 / graphics.DpiX);
                int h = (int)(height * 96.0 / graphics.DpiY);
                sz.Height = h;
                sz.Width = w;
            }

            return sz;
        }

        public static System.Drawing.Size ToPixelSize(System.Drawing.Size sz)
        {
            return ToPixelSize(sz.Width, sz.Height);
        }
        /// <summary>
        /// Scales the X and Y coordinates with the size conversion, so a point is scaled exactly
        /// like a size.
        /// </summary>
        public static System.Drawing.Point ScreenPointToLogicalPoint(System.Drawing.Point p)
        {
            System.Drawing.Size sz = ToPixelSize(p.X, p.Y);
            return new System.Drawing.Point(sz.Width, sz.Height);
        }
        public void SetNotifcationWindow(Window mainWindow)
        {
            this._bounds = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            this._bounds.Size = ToPixelSize(this._bounds.Size);
            this._workingArea = SystemInformation.WorkingArea;
            this._workingArea.Location = ScreenPointToLogicalPoint(this._workingArea.Location);
            this._workingArea.Size = ToPixelSize(this._workingArea.Size);
            // The check runs after the screen fields are updated, so they change even when this
            // throws.
            if (mainWindow == null)
                throw new ArgumentNullException("mainWindow");
            this._mainWindow = mainWindow;

            // Layout is updated first so ActualHeight and ActualWidth hold measured values for the
            // placement below.
            _mainWindow.UpdateLayout();
            _mainWindow.WindowState = WindowState.Normal;
            _mainWindow.Visibility = Visibility.Visible;
            // When the working area starts below the top edge, the window goes to the bottom of
            // the full screen; otherwise it goes to the bottom of the working area, e.g. 1040 -
            // 300 = 740.
            _mainWindow.Top = this._workingArea.Y > 0 ? this._bounds.Height - this._mainWindow.ActualHeight : this._workingArea.Height - this._mainWindow.ActualHeight;
            _mainWindow.Left = this._workingArea.X > 0 ? this._bounds.Width - this._mainWindow.ActualWidth : this._workingArea.Width - this._mainWindow.ActualWidth;
        }

    }
}
