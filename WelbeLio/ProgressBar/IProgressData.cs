using System;

namespace WelbeLio.ProgressBar
{
    /// <summary>
    /// The shared progress bar a long task shows in the shell; CancelRequested fires when the user
    /// presses its cancel button.
    /// </summary>
    public interface IProgressData
    {
        bool IsVisible { get; set; }

        bool EnableCancelButton { get; set; }

        bool IsIndeterminateProgress { get; set; }

        int Progress { get; set; }

        string Title { get; set; }

        string Description { get; set; }

        bool InOCC { get; set; }

        string ToolBranding { get; set; }

        event EventHandler CancelRequested;
    }
}
