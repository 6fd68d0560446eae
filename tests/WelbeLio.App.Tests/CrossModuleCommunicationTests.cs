/*
 * Tests the publish/subscribe and query paths of CrossModuleCommunication. The first test runs a
 * WPF Dispatcher on a background thread as AppCore's UI dispatcher. It checks that a
 * calling-thread subscriber runs on the publisher's thread, a UI-thread subscriber on the
 * dispatcher's thread and a background subscriber on a third thread. The other tests check that
 * UI-thread subscribers run on the publisher's thread when no dispatcher is set, and that Ask
 * hands over every reply, in subscription order, before it returns.
 */
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using WelbeLio.App;
using WelbeLio.PubSub;
using Xunit;

namespace WelbeLio.App.Tests
{
    public class CrossModuleCommunicationTests
    {
        [Fact]
        public void Publish_runs_each_subscriber_on_the_thread_it_asked_for()
        {
            Dispatcher uiDispatcher = null;
            var uiReady = new ManualResetEvent(false);
            var uiThread = new Thread(() =>
            {
                // CurrentDispatcher creates the dispatcher for this thread, and the handle is
                // stored before Run blocks so the test thread can use it.
                uiDispatcher = Dispatcher.CurrentDispatcher;
                uiReady.Set();
                Dispatcher.Run();
            });
            uiThread.IsBackground = true;
            uiThread.Start();
            // Waiting here makes sure uiDispatcher is set before it is stored in AppCore.
            uiReady.WaitOne();
            AppCore.UIDispatcher = uiDispatcher;

            try
            {
                int publisherRanOn = 0, uiRanOn = 0, backgroundRanOn = 0;
                // Only the UI and background subscribers signal, so the count starts at 2; the
                // calling-thread one is checked as soon as Publish returns.
                var delivered = new CountdownEvent(2);
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(x => publisherRanOn = Thread.CurrentThread.ManagedThreadId, DispatchThread.Calling_Thread);
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(x => { uiRanOn = Thread.CurrentThread.ManagedThreadId; delivered.Signal(); }, DispatchThread.UIThread);
                CrossModuleCommunication<CrossPluginCommandXME>.Subscribe(x => { backgroundRanOn = Thread.CurrentThread.ManagedThreadId; delivered.Signal(); }, DispatchThread.BGNoSync);

                CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "AcceptEULA" });

                // The calling-thread subscriber must already have run when Publish returns.
                Assert.Equal(Thread.CurrentThread.ManagedThreadId, publisherRanOn);
                Assert.True(delivered.Wait(5000));
                Assert.Equal(uiThread.ManagedThreadId, uiRanOn);
                Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, backgroundRanOn);
                Assert.NotEqual(uiThread.ManagedThreadId, backgroundRanOn);
            }
            finally
            {
                // The dispatcher is removed from AppCore before shutdown so later tests do not
                // post to a stopped dispatcher.
                AppCore.UIDispatcher = null;
                uiDispatcher.InvokeShutdown();
            }
        }

        [Fact]
        public void UIThread_subscriber_runs_on_the_publisher_thread_when_no_UI_dispatcher_is_set()
        {
            // Cleared here because AppCore is static and an earlier test may have left a
            // dispatcher in it.
            AppCore.UIDispatcher = null;
            int ranOn = 0;
            CrossModuleCommunication<StatusCheckXME>.Subscribe(x => ranOn = Thread.CurrentThread.ManagedThreadId, DispatchThread.UIThread);

            CrossModuleCommunication<StatusCheckXME>.Publish(new StatusCheckXME { EventTarget = "-manualcheck" });

            Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
        }

        [Fact]
        public void Ask_hands_every_query_reply_to_the_callback_before_returning()
        {
            CrossModuleCommunication<QueryMiteVelSettingXME>.SubscribeForQuery("MiteVelUpdateBL", q => q.EventTarget == "CheckingMiteVelSetting");
            CrossModuleCommunication<QueryMiteVelSettingXME>.SubscribeForQuery("AdvancedTools", q => 42);

            CrossModuleCallbackData[] replies = null;
            CrossModuleCommunication<QueryMiteVelSettingXME>.Ask(new QueryMiteVelSettingXME { EventTarget = "CheckingMiteVelSetting" }, r => replies = r);

            Assert.NotNull(replies);
            // Replies arrive in subscription order: the update plug-in's predicate gives true for
            // this target, then the constant 42.
            Assert.Equal(new object[] { true, 42 }, replies.Select(r => r.PluginReply).ToArray());
        }
    }
}
