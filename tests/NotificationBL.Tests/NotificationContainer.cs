using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.Logger;

namespace NotificationBL.Tests
{
    /// <summary>
    /// The notification plug-in composed in a container of its own, with the logger the hosts
    /// register, as the given host process.
    /// </summary>
    public class NotificationContainer : ContainerService
    {
        public NotificationContainer(VCHostProcess hostProcess, ILogger logger)
            : base(new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(NotificationModuleInit).Assembly))))
        {
            AppCore.HostProcess = hostProcess;
            Container.ComposeExportedValue<ILogger>(logger);
            AppCore.ApplicationService = this;
        }
    }
}
