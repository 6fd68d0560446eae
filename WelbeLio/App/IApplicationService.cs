using System;
using System.Collections.Generic;

namespace WelbeLio.App
{
    /// <summary>
    /// Resolves parts from the host's MEF container.
    /// </summary>
    public interface IApplicationService
    {
        T GetInstanceOf<T>();

        T GetInstanceOf<T>(string contractName);

        Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName);

        List<T> GetManyInstancesOf<T>();

        void Shutdown();
    }
}
