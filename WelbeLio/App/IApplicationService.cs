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

        Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName);

        List<T> GetManyInstancesOf<T>();
    }
}
