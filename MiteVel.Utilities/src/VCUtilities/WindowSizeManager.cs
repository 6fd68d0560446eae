/*
 * Decides whether the WPF app is in a snapped layout by comparing the work area with the primary
 * screen width. IsSnapView drives the other two helpers. GetDeviceCaps turns the screen DC's
 * logical DPI into scale factors, and GetTaskbarPosInfo asks the shell for the taskbar's edge,
 * rectangle and auto-hide state. Taskbar pixels are divided by the scale so they can be compared
 * with WPF's device-independent sizes.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;

namespace MiteVel.Utilities.VCUtilities
{
    public class WindowSizeManager
    {
        [DllImport("shell32.dll", PreserveSig = true)]
        public static extern IntPtr SHAppBarMessage(uint dwMessage, ref APPBARDATA pData);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr GetDC(IntPtr hWnd);
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr ReleaseDC(IntPtr hWnd, IntPtr hDc);

        [DllImport("gdi32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        /// <summary>
        /// Values of the shell ABM_ messages. Only GetTaskBarPos and GetAutoHideBar are sent here.
        /// </summary>
        public enum AppBarMessages
        {
            New = 0x00,
            Remove = 0x01,
            QueryPos = 0x02,
            SetPos = 0x03,
            GetState = 0x04,
            GetTaskBarPos = 0x05,
            Activate = 0x06,
            GetAutoHideBar = 0x07,
            SetAutoHideBar = 0x08,
            WindowPosChanged = 0x09,
            SetState = 0x0A,
        }

        public enum AppBarEdge
        {
            ABE_LEFT = 0,
            ABE_TOP,
            ABE_RIGHT,
            ABE_BOTTOM
        }

        public enum AppBarStates
        {
            AutoHide = 0x01,
            AlwaysOnTop = 0x02,
        }

        /// <summary>
        /// The layout must match the native APPBARDATA. cbSize is set to its marshalled size before
        /// the first message is sent.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct APPBARDATA
        {
            public Int32 cbSize;
            public IntPtr hWnd;
            public UInt32 uCallbackMessage;
            public UInt32 uEdge;
            public RECT rc;
            public Int32 lParam;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct RECT
        {
            public int _Left;
            public int _Top;
            public int _Right;
            public int _Bottom;
        }
        /// <summary>
        /// GetDeviceCaps indexes for horizontal and vertical logical DPI.
        /// </summary>
        const int LOGPIXELSX = 88;    /* Logical pixels/inch in X */
        const int LOGPIXELSY = 90;    /* Logical pixels/inch in Y */


        public static void GetTaskbarPosInfo(ref Rectangle taskbarRect, ref AppBarEdge eTaskbarEdge, ref AppBarStates eTaskbarState)
        {
            // Default state, replaced only when an auto-hide bar is found.
            eTaskbarState = AppBarStates.AlwaysOnTop;

            APPBARDATA abd = new APPBARDATA();
            abd.cbSize = Marshal.SizeOf(typeof(APPBARDATA));

            // Fills abd.uEdge and abd.rc with the taskbar's edge and its screen rectangle in
            // physical pixels.
            SHAppBarMessage((uint)AppBarMessages.GetTaskBarPos, ref abd);
            eTaskbarEdge = (AppBarEdge)abd.uEdge;

            // Reuses uEdge from the previous call, so it asks for an auto-hide bar on the
            // taskbar's own edge. A non-zero handle means one exists.
            IntPtr intPtr = SHAppBarMessage((uint)AppBarMessages.GetAutoHideBar, ref abd);
            if (0 != intPtr.ToInt64())
            {
                eTaskbarState = AppBarStates.AutoHide;
            }

            taskbarRect = Rectangle.FromLTRB(abd.rc._Left, abd.rc._Top, abd.rc._Right, abd.rc._Bottom);
        }

        public static void GetDeviceCaps(ref double dpiX, ref double dpiY)
        {
            dpiX = 0;
            dpiY = 0;

            // A null window gives the DC for the whole screen, which is released right after the
            // two reads.
            IntPtr hdc = GetDC(IntPtr.Zero);
            Int32 dpiX_tmp = GetDeviceCaps(hdc, LOGPIXELSX);
            Int32 dpiY_tmp = GetDeviceCaps(hdc, LOGPIXELSY);
            ReleaseDC(((IntPtr)0), hdc);
            // Scale relative to 96 DPI: 144 gives 1.5 and 96 gives 1.0. The integer DPI is divided
            // by a double so the fraction is kept.
            dpiX = dpiX_tmp / 96.0;
            dpiY = dpiY_tmp / 96.0;
        }

        public static bool IsSnapView()
        {
            bool isSnap = false;
            // WPF sizes are device-independent, so this first comparison needs no scaling.
            if (SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
            { //Snapの可能性あり
                //WorkAreaはPrimaryScreenWidthを維持しているが、Snap時は作業領域が狭まっている
                double dpiX = 1.0;
                double dpiY = 1.0;
                GetDeviceCaps(ref dpiX, ref dpiY);
                // Clamping stops the later division from enlarging the taskbar width when the DC
                // reports less than 96 DPI or returns 0.
                dpiX = dpiX < 1.0 ? 1.0 : dpiX;
                dpiY = dpiY < 1.0 ? 1.0 : dpiY;

                Rectangle taskbarRect = new Rectangle();

                AppBarEdge eTaskbarEdge = AppBarEdge.ABE_LEFT;
                AppBarStates eTaskbarState = AppBarStates.AlwaysOnTop;
                
                GetTaskbarPosInfo(ref taskbarRect, ref eTaskbarEdge, ref eTaskbarState);
                // Example: a 1920-wide screen at scale 1.5 with a 60 px left taskbar (40 units). A
                // work area of 1880 gives 1880 + 40 = 1920, which is not less, so the view is not
                // snapped. A work area of 1200 gives 1240 < 1920, so the view counts as snapped. A
                // taskbar that auto-hides or sits at the top or bottom counts as snapped whenever
                // the work area is narrower at all.
                if (eTaskbarState == AppBarStates.AutoHide ||
                    eTaskbarEdge == WindowSizeManager.AppBarEdge.ABE_BOTTOM ||
                    eTaskbarEdge == WindowSizeManager.AppBarEdge.ABE_TOP ||
                    SystemParameters.WorkArea.Width + (taskbarRect.Width / dpiX) < SystemParameters.PrimaryScreenWidth)
                { //Snap
                    isSnap = true;
                }
            }

            return isSnap;
        }
    }
}
