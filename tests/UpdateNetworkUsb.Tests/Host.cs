/*
 * Builds a MEF container over a plug-in's assembly and the assembly that holds AppCore, then adds
 * the recorders below as the exports for the self-update, notification and progress-bar contracts.
 * The constructor also makes the new Host AppCore's application service and gives AppCore a new
 * state manager, so each Host replaces the static state the previous test left. Updater counts
 * update checks and installs and returns a download status the test can set. ProgressBar remembers
 * whether it was ever made visible, and Tray ignores every call.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;
using WelbeLio.ProgressBar;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UpdateNetworkUsb.Tests
{
    /// <summary>
    /// Composes a plug-in assembly with the framework the way the host does; the services other
    /// processes provide (tray notifications, the progress bar) and the vendor updater are
    /// recorders.
    /// </summary>
    internal class Host : ContainerService
    {
        /// <summary>
        /// Public so a test can change DownloadResult and read the Checks and Installs counters on
        /// the same instance the plug-in was handed.
        /// </summary>
        public readonly Updater Updater = new Updater();
        public readonly ProgressBar Progress = new ProgressBar();

        /// <summary>
        /// The true argument asks CompositionContainer for a thread-safe container over both
        /// catalogs.
        /// </summary>
        public Host(Type pluginType)
            : base(new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(pluginType.Assembly), new AssemblyCatalog(typeof(AppCore).Assembly)), true))
        {
            // Values added with ComposeExportedValue sit beside the parts found in the catalogs
            // and answer imports of these three contracts.
            Container.ComposeExportedValue<ISelfUpdate>(Updater);
            Container.ComposeExportedValue<INotification>(new Tray());
            Container.ComposeExportedValue<IProgressData>(Progress);
            // AppCore is static, so this reaches every test in the process; the assembly attribute
            // above turns off parallel runs so only one Host owns it at a time.
            AppCore.ApplicationService = this;
            AppCore.StateManager = new WelbeLio.StateManager.StateManager();
        }
    }

    internal class Updater : ISelfUpdate
    {
        public int Checks;
        public int DownloadResult = 6;
        public int Installs;

        public bool IsVU5Available() { return true; }
        public int GetSoftwareUpdateAvailableStatus(out bool bStatus) { bStatus = false; return 5; }
        /// <summary>
        /// Counts each call and always reports that no update is available.
        /// </summary>
        public bool GetAvailableSelfUpdateAndFreeVUObject() { Checks++; return false; }
        public int DownloadSoftwares() { return DownloadResult; }
        public int InstallSoftwares(string path, string argument) { Installs++; return 5; }
        public void CancelVUAction() { }
    }

    internal class ProgressBar : IProgressData
    {
        public bool WasShown;
        private bool _isVisible;

        /// <summary>
        /// WasShown can only turn true: showing the bar and then hiding it leaves WasShown true and
        /// IsVisible false, which is how a test sees that the bar appeared and was hidden again.
        /// </summary>
        public bool IsVisible { get { return _isVisible; } set { _isVisible = value; WasShown |= value; } }
        public bool EnableCancelButton { get; set; }
        public bool IsIndeterminateProgress { get; set; }
        public int Progress { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public bool InOCC { get; set; }
        public string ToolBranding { get; set; }
        public event EventHandler CancelRequested;
    }

    internal class Tray : INotification
    {
        public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type,
                                    ToastDuration duration, string description, NotifyType notifyType) { }
        public void SetSystemTrayIconAsync(SystemStateIcon iconState) { }
        public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior) { }
        public void SetSystemTrayTooltipAsync(string tooltip) { }
    }
}
