using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Threading;

namespace WelbeLio.App
{
    /// <summary>
    /// In-process messaging between plug-ins, one channel per message type. Publish hands the
    /// message to every subscriber on the thread it asked for; Ask collects the answers of the
    /// query subscribers and hands them to the callback before it returns.
    /// </summary>
    public static class CrossModuleCommunication<T>
    {
        private static readonly object _sync = new object();
        private static readonly List<Subscription> _subscriptions = new List<Subscription>();
        private static readonly List<KeyValuePair<string, Func<T, object>>> _queries = new List<KeyValuePair<string, Func<T, object>>>();

        public static void Subscribe(Action<T> action, DispatchThread dispatchThread = DispatchThread.PublisherThread)
        {
            if (action == null)
                throw new ArgumentNullException("action");

            lock (_sync)
            {
                _subscriptions.Add(new Subscription(action, dispatchThread));
            }
        }

        public static void SubscribeForQuery(string pluginName, Func<T, object> query)
        {
            if (query == null)
                throw new ArgumentNullException("query");

            lock (_sync)
            {
                // One query handler per plug-in: subscribing again replaces the earlier one.
                _queries.RemoveAll(q => q.Key == pluginName);
                _queries.Add(new KeyValuePair<string, Func<T, object>>(pluginName, query));
            }
        }

        public static void Publish(T message)
        {
            Subscription[] subscriptions;
            lock (_sync)
            {
                subscriptions = _subscriptions.ToArray();
            }

            foreach (Subscription subscription in subscriptions)
            {
                subscription.Deliver(message);
            }
        }

        public static void Ask(T question, Action<CrossModuleCallbackData[]> callback)
        {
            KeyValuePair<string, Func<T, object>>[] queries;
            lock (_sync)
            {
                queries = _queries.ToArray();
            }

            var replies = new List<CrossModuleCallbackData>();
            foreach (KeyValuePair<string, Func<T, object>> query in queries)
            {
                replies.Add(new CrossModuleCallbackData { PluginReply = query.Value(question) });
            }

            if (callback != null)
            {
                callback(replies.ToArray());
            }
        }

        private class Subscription
        {
            private readonly Action<T> _action;
            private readonly DispatchThread _dispatchThread;

            public Subscription(Action<T> action, DispatchThread dispatchThread)
            {
                _action = action;
                _dispatchThread = dispatchThread;
            }

            public void Deliver(T message)
            {
                switch (_dispatchThread)
                {
                    case DispatchThread.UIThread:
                        var dispatcher = AppCore.UIDispatcher;
                        if (dispatcher == null || dispatcher.CheckAccess())
                        {
                            _action(message);
                        }
                        else
                        {
                            dispatcher.BeginInvoke(DispatcherPriority.Normal, _action, message);
                        }
                        break;

                    case DispatchThread.Background:
                        Task.Factory.StartNew(() => _action(message));
                        break;

                    default:
                        _action(message);
                        break;
                }
            }
        }
    }
}
