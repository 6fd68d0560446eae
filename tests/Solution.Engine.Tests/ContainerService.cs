using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using WelbeLio.App;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Solution.Engine.Tests
{
    internal class ContainerService : IApplicationService
    {
        private readonly CompositionContainer _container;

        public ContainerService(CompositionContainer container) { _container = container; }

        public T GetInstanceOf<T>() { return _container.GetExportedValue<T>(); }
        public T GetInstanceOf<T>(string contractName) { return _container.GetExportedValue<T>(contractName); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return _container.GetExport<T, TMetadata>(contractName); }
        public List<T> GetManyInstancesOf<T>() { return _container.GetExportedValues<T>().ToList(); }
        public void Shutdown() { _container.Dispose(); }
    }
}
