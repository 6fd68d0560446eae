using System.Collections.Generic;
using System.Windows.Threading;
using WelbeLio.WcfHelper;

namespace WelbeLio.App
{
    /// <summary>
    /// Process-wide state shared by the host and every plug-in it loads.
    /// </summary>
    public static class AppCore
    {
        private static readonly Dictionary<string, object> _propertyBag = new Dictionary<string, object>();
        private static readonly WcfHostManager _wcfHosts = new WcfHostManager();

        public static IApplicationService ApplicationService { get; set; }

        public static VCHostProcess HostProcess { get; set; }

        public static WelbeLio.StateManager.StateManager StateManager { get; set; }

        public static Dispatcher UIDispatcher { get; set; }

        public static Dictionary<string, object> PropertyBag
        {
            get { return _propertyBag; }
        }

        public static WcfHostManager WcfHosts
        {
            get { return _wcfHosts; }
        }
    }
}
