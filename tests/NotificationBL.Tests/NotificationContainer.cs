using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using WelbeLio.App;
using WelbeLio.Logger;

namespace NotificationBL.Tests
{
    /// <summary>
    /// The notification plug-in composed in a container of its own, with the logger the hosts
    /// register, as the given host process.
    /// </summary>
    public class NotificationContainer : IApplicationService
    {
        private readonly CompositionContainer _container;

        public NotificationContainer(VCHostProcess hostProcess, ILogger logger)
        {
            AppCore.HostProcess = hostProcess;
            AggregateCatalog catalog = new AggregateCatalog(new AssemblyCatalog(typeof(NotificationModuleInit).Assembly));
            _container = new CompositionContainer(catalog);
            _container.ComposeExportedValue<ILogger>(logger);
            AppCore.ApplicationService = this;
        }

        public T GetInstanceOf<T>() { return _container.GetExportedValue<T>(); }
        public T GetInstanceOf<T>(string contractName) { return _container.GetExportedValue<T>(contractName); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return _container.GetExport<T, TMetadata>(contractName); }
        public List<T> GetManyInstancesOf<T>() { return _container.GetExportedValues<T>().ToList(); }
        public void Shutdown() { _container.Dispose(); }
    }
}
