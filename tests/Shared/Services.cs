using System;
using System.Collections.Generic;
using WelbeLio.App;

namespace Tests.Shared
{
    /// <summary>
    /// The application service with only the parts a test adds, one a type.
    /// </summary>
    internal class Services : IApplicationService
    {
        private readonly Dictionary<Type, object> _parts = new Dictionary<Type, object>();

        public Services Add<T>(T part) { _parts[typeof(T)] = part; return this; }
        public T GetInstanceOf<T>() { object p; return _parts.TryGetValue(typeof(T), out p) ? (T)p : default(T); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return null; }
        public List<T> GetManyInstancesOf<T>() { return new List<T>(); }
    }
}
