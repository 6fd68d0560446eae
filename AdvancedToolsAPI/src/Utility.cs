/*
 * Shows Windows API Code Pack task dialogs and returns the button the user chose. Both methods
 * turn an int bit mask into standard buttons and set the icon, caption, instruction and text.
 * ShowDialog sets the app's main window as owner, while ShowDialogInBackground sets no owner.
 */
using System;
using System.Windows.Interop;
using System.Windows;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace AdvancedToolsAPI
{
    public class Utility
    {
        /// <summary>
        /// The bit mask maps 1 to Ok, 2 to Yes, 4 to No, 8 to Cancel, 16 to Retry and 32 to Close.
        /// For example, 6 gives Yes and No, and 9 gives Ok and Cancel.
        /// </summary>
        public static TaskDialogResult ShowDialog(String caption, String content, String instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            TaskDialog taskDialog = new TaskDialog();

            // The application's main window will be the "owner" of the TaskDialog.
            // Technically, it will be the "owner" for the Win32 call to TaskDialogIndirect.
            taskDialog.OwnerWindowHandle = new WindowInteropHelper(Application.Current.MainWindow).Handle;

            // With no bits set, or only bits above 32, the dialog gets None as its button set.
            TaskDialogStandardButtons buttons = TaskDialogStandardButtons.None;

            if ((buttonSet & (1)) == (1))
                buttons |= TaskDialogStandardButtons.Ok;

            // The bits are tested out of order, but OR-ing makes the order irrelevant.
            if ((buttonSet & (1 << 3)) == (1 << 3))
                buttons |= TaskDialogStandardButtons.Cancel;

            if ((buttonSet & (1 << 1)) == (1 << 1))
                buttons |= TaskDialogStandardButtons.Yes;

            if ((buttonSet & (1 << 2)) == (1 << 2))
                buttons |= TaskDialogStandardButtons.No;

            if ((buttonSet & (1 << 5)) == (1 << 5))
                buttons |= TaskDialogStandardButtons.Close;

            if ((buttonSet & (1 << 4)) == (1 << 4))
                buttons |= TaskDialogStandardButtons.Retry;

            taskDialog.Icon = icon;
            taskDialog.StandardButtons = buttons;
            taskDialog.InstructionText = instruction;
            taskDialog.Caption = caption;
            taskDialog.Text = content;

            // Show blocks until the dialog closes.
            return taskDialog.Show();
        }

        /// <summary>
        /// This uses the same bit mapping as ShowDialog but sets no OwnerWindowHandle. It does not
        /// read Application.Current.MainWindow, so the dialog is not tied to the main window.
        /// </summary>
        public static TaskDialogResult ShowDialogInBackground(String caption, String content, String instruction, int buttonSet, TaskDialogStandardIcon icon)
        {
            TaskDialog taskDialog = new TaskDialog();

            TaskDialogStandardButtons buttons = TaskDialogStandardButtons.None;

            if ((buttonSet & (1)) == (1))
                buttons |= TaskDialogStandardButtons.Ok;

            if ((buttonSet & (1 << 3)) == (1 << 3))
                buttons |= TaskDialogStandardButtons.Cancel;

            if ((buttonSet & (1 << 1)) == (1 << 1))
                buttons |= TaskDialogStandardButtons.Yes;

            if ((buttonSet & (1 << 2)) == (1 << 2))
                buttons |= TaskDialogStandardButtons.No;

            if ((buttonSet & (1 << 5)) == (1 << 5))
                buttons |= TaskDialogStandardButtons.Close;

            if ((buttonSet & (1 << 4)) == (1 << 4))
                buttons |= TaskDialogStandardButtons.Retry;

            taskDialog.Icon = icon;
            taskDialog.StandardButtons = buttons;
            taskDialog.InstructionText = instruction;
            taskDialog.Caption = caption;
            taskDialog.Text = content;

            return taskDialog.Show();
        }
    }
}
