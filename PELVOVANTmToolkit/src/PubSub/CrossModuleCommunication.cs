using System;
using System.Collections.Generic;

#if VAIOTMTOOLKIT
namespace VAIOTmToolkit.PubSub
#elif OBVOVIKTOOLKIT
namespace ObvoVikToolkit.PubSub
#else
namespace PELVOVANTmToolkit.PubSub
#endif
{
    /// <summary>
    /// In-process messaging between the host and its plug-ins, one channel per message type.
    /// Publish hands the message to every subscriber on the publishing thread.
    /// </summary>
    public static class CrossModuleCommunication<T>
    {
        private static readonly object _sync = new object();
        private static readonly List<Action<T>> _subscribers = new List<Action<T>>();

        public static void Subscribe(Action<T> action, DispatchThread dispatchThread)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            lock (_sync)
            {
                _subscribers.Add(action);
            }
        }

        public static void Publish(T message)
        {
            Action<T>[] subscribers;
            lock (_sync)
            {
                subscribers = _subscribers.ToArray();
            }

            foreach (Action<T> subscriber in subscribers)
            {
                subscriber(message);
            }
        }
    }
}
