/*
 * Registers the notification plugin with the host through MEF, as one shared IModuleInit instance.
 * Initialize marks the module initialized first. Then, only in the service daemon process, it
 * resolves INotificationBusiness, opens a NotificationHost and registers it under the plugin name.
 * In other host processes only the flag is set.
 */
using System.ComponentModel.Composition;
using NotificationAPI;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.Plugins;
using NotificationBL.Wcf;

namespace NotificationBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class NotificationModuleInit : IModuleInit
    {
        #region IModuleInit Members
        public void Initialize()
        {
            IsInitialized = true;

            if (AppCore.HostProcess == VCHostProcess.ServiceDaemon)
            {
                // Any failure while opening or registering the host is logged and not rethrown, so
                // the plugin still reports itself as initialized.
                try
                {
                    AppCore.ApplicationService.GetInstanceOf<INotificationBusiness>();
                    NotificationHost notificationHost = new NotificationHost();
                    notificationHost.Open();
                    // Registration follows Open, so a host that fails to open is never registered.
                    AppCore.WcfHosts.RegisterHost(Constants.PLUGIN_NAME, notificationHost);
                }
                catch (System.Exception ex)
                {
                    System.Diagnostics.Trace.TraceError("Notification host could not be opened or registered: {0}", ex);
                }
            }
        }

        public void ConfigureLocalization()
        {
        }

        public bool IsInitialized { get; set; }
        #endregion
    }
}
