/*
 * Opens URLs in a browser after a connection check that may prompt.
 */
using System;

namespace WelbeLio.APIs
{
    public interface ILaunchBrowser
    {
        IntPtr ParentWindowHandel { get; set; }

        bool IsConnectionAllowed(bool showPrompt, bool showError);

        void LaunchBrowser(string url);
    }
}
