using System.Collections.Generic;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.App
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.App
#else
namespace PELVOVANTmToolkit.App
#endif
{
    /// <summary>
    /// Process-wide state of a toolkit host: which host it is, the window messages the plug-ins
    /// want relayed, and the MEF container the bootstrapper built.
    /// </summary>
    public static class AppCore
    {
        private static readonly List<int> _messageList = new List<int>();

        public static VDHostProcess HostProcess { get; set; }

        /// <summary>
        /// Window message ids the host form publishes as EventPublishXME; plug-ins add the ids
        /// they handle.
        /// </summary>
        public static List<int> MessageList
        {
            get { return _messageList; }
        }

        public static IApplicationService ApplicationService { get; set; }
    }
}
