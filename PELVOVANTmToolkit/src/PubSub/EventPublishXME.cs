using System;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.PubSub
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.PubSub
#else
namespace PELVOVANTmToolkit.PubSub
#endif
{
    /// <summary>
    /// A window message of the host form relayed to the plug-ins (EventTarget "SystemEvent").
    /// </summary>
    public class EventPublishXME
    {
        public string EventTarget { get; set; }

        public int Msg { get; set; }

        public IntPtr LParam { get; set; }

        public IntPtr WParam { get; set; }

        public IntPtr Result { get; set; }
    }
}
