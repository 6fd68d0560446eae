using System.Collections.Generic;

namespace WelbeLio.WcfHelper
{
    /// <summary>
    /// Keeps the opened hosts of a process by name.
    /// </summary>
    public class WcfHostManager
    {
        private readonly Dictionary<string, WcfHostBase> _hosts = new Dictionary<string, WcfHostBase>();
        private readonly object _sync = new object();

        public void RegisterHost(string name, WcfHostBase host)
        {
            lock (_sync)
            {
                _hosts[name] = host;
            }
        }
    }
}
