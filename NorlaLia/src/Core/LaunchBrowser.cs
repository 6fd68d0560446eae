using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using JalreZa;
using WelbeLio.APIs;

namespace NorlaLia.Core
{
    /// <summary>
    /// Opens web pages in the user's browser. Going online is allowed by InternetConnect's rule:
    /// connected, and on a pay connection only when the settings allow it.
    /// </summary>
    [Export(typeof(ILaunchBrowser))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LaunchBrowser : ILaunchBrowser
    {
        public IntPtr ParentWindowHandel { get; set; }

        public bool IsConnectionAllowed(bool showPrompt, bool showError)
        {
            return new InternetConnect { ParentWindowHandel = ParentWindowHandel }.IsConnectionAllowed();
        }

        void ILaunchBrowser.LaunchBrowser(string url)
        {
            Process.Start(url);
        }
    }
}
