/*
 * Looks up the first top-level window of class "HH Parent" with FindWindow and moves its top-left
 * corner with SetWindowPos. The window's size and Z-order stay as they are.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;

namespace VCSystemTray.HelpPos
{
    /// <summary>
    /// Moves the HTML Help window just opened to a screen position.
    /// </summary>
    public static class SetHelpPos
    {
        private const uint SWP_NOSIZE = 0x0001;
        private const uint SWP_NOZORDER = 0x0004;

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr FindWindow(string className, string windowName);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy, uint flags);

        public static bool MoveHelpWindow(Point position)
        {
            IntPtr helpWindow = FindWindow("HH Parent", null);
            // A zero handle means no such window exists, so false is returned and nothing moves.
            if (helpWindow == IntPtr.Zero)
                return false;
            // Coordinates are truncated toward zero, so 10.7 becomes 10. The zero width and height
            // are ignored because SWP_NOSIZE is set.
            return SetWindowPos(helpWindow, IntPtr.Zero, (int)position.X, (int)position.Y, 0, 0, SWP_NOSIZE | SWP_NOZORDER);
        }
    }
}
