// Stand-in for Microsoft.WindowsAPICodePack.Dialogs.TaskDialogButton: a custom button of the task dialog.
namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public class TaskDialogButton : TaskDialogCommandLink
    {
        public TaskDialogButton(string name, string text)
            : base(name, text)
        {
        }

        public bool Default { get; set; }

        public bool ShowElevationIcon { get; set; }
    }
}
