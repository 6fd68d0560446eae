// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (no package serves it): the task dialog is shown as a WinForms message box.
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    [Flags]
    public enum TaskDialogStandardButtons
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32
    }

    public enum TaskDialogResult
    {
        None = 0,
        Ok = 1,
        Yes = 2,
        No = 4,
        Cancel = 8,
        Retry = 16,
        Close = 32,
        CustomButtonClicked = 256
    }

    public enum TaskDialogStandardIcon
    {
        None = 0,
        Warning = 65535,
        Error = 65534,
        Information = 65533,
        Shield = 65532
    }

    public enum TaskDialogStartupLocation
    {
        CenterScreen,
        CenterOwner
    }

    public class TaskDialog
    {
        public TaskDialogStandardIcon Icon { get; set; }
        public TaskDialogStandardButtons StandardButtons { get; set; }
        public string InstructionText { get; set; }
        public string Caption { get; set; }
        public string Text { get; set; }
        public IntPtr OwnerWindowHandle { get; set; }
        public TaskDialogStartupLocation StartupLocation { get; set; }

        public TaskDialogResult Show()
        {
            TaskDialogStandardButtons b = StandardButtons;
            MessageBoxButtons buttons = MessageBoxButtons.OK;
            if ((b & TaskDialogStandardButtons.Yes) != 0 && (b & TaskDialogStandardButtons.No) != 0)
                buttons = (b & TaskDialogStandardButtons.Cancel) != 0 ? MessageBoxButtons.YesNoCancel : MessageBoxButtons.YesNo;
            else if ((b & TaskDialogStandardButtons.Retry) != 0)
                buttons = MessageBoxButtons.RetryCancel;
            else if ((b & TaskDialogStandardButtons.Cancel) != 0)
                buttons = MessageBoxButtons.OKCancel;

            MessageBoxIcon icon = MessageBoxIcon.None;
            if (Icon == TaskDialogStandardIcon.Information) icon = MessageBoxIcon.Information;
            else if (Icon == TaskDialogStandardIcon.Warning || Icon == TaskDialogStandardIcon.Shield) icon = MessageBoxIcon.Warning;
            else if (Icon == TaskDialogStandardIcon.Error) icon = MessageBoxIcon.Error;

            string text = string.IsNullOrEmpty(InstructionText) ? Text : InstructionText + Environment.NewLine + Environment.NewLine + Text;
            switch (MessageBox.Show(text, Caption, buttons, icon))
            {
                case DialogResult.OK: return TaskDialogResult.Ok;
                case DialogResult.Yes: return TaskDialogResult.Yes;
                case DialogResult.No: return TaskDialogResult.No;
                case DialogResult.Retry: return TaskDialogResult.Retry;
                case DialogResult.Cancel: return (b & TaskDialogStandardButtons.Close) != 0 ? TaskDialogResult.Close : TaskDialogResult.Cancel;
                default: return TaskDialogResult.None;
            }
        }
    }
}
