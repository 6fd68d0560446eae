using System;
using System.Collections.Generic;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using WelbeLio.App;

namespace Tests.Shared
{
    /// <summary>
    /// A composition container handed to the code as its application service, the way a host
    /// hands its own.
    /// </summary>
    public class ContainerService : IApplicationService
    {
        public readonly CompositionContainer Container;

        public ContainerService(CompositionContainer container) { Container = container; }

        public T GetInstanceOf<T>() { return Container.GetExportedValue<T>(); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return Container.GetExport<T, TMetadata>(contractName); }
        public List<T> GetManyInstancesOf<T>() { return Container.GetExportedValues<T>().ToList(); }
    }
}
