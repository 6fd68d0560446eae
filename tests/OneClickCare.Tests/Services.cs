using System;
using System.Collections.Generic;
using System.Threading;
using OneClickCareAPI;
using WelbeLio.App;

namespace OneClickCare.Tests
{
    internal class Services : IApplicationService
    {
        private readonly Dictionary<Type, object> _parts = new Dictionary<Type, object>();

        public Services Add<T>(T part) { _parts[typeof(T)] = part; return this; }
        public T GetInstanceOf<T>() { object p; return _parts.TryGetValue(typeof(T), out p) ? (T)p : default(T); }
        public T GetInstanceOf<T>(string contractName) { return GetInstanceOf<T>(); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return null; }
        public List<T> GetManyInstancesOf<T>() { return new List<T>(); }
        public void Shutdown() { }
    }

    /// <summary>
    /// Stands where the one-click view model receives the end of each operation.
    /// </summary>
    internal class Presentation : IOneClickCarePresentation
    {
        public readonly AutoResetEvent Done = new AutoResetEvent(false);
        public int Result;
        public OCCOperation Operation;

        public void UpdateCompletedOperation(int result, OCCOperation operation, FixType fix = FixType.All)
        {
            Result = result;
            Operation = operation;
            Done.Set();
        }
    }
}
