/*
 * Checks that a command line sent through the cross-process service from a thread other than the
 * UI thread is published again as CommandLineParametersXME on AppCore's UI dispatcher thread. A
 * dispatcher runs a frame of its own on a background thread. A calling-thread subscriber records
 * where it ran and what it received, while a separate thread makes the SendCommand call.
 */
using System.Threading;
using System.Windows.Threading;
using WelbeLio.PubSub;
using Xunit;

namespace WelbeLio.App.Tests
{
    public class CrossProcessCommunicationTests
    {
        [Fact]
        public void A_forwarded_command_line_is_published_on_the_UI_thread()
        {
            Dispatcher uiDispatcher = null;
            var uiReady = new ManualResetEvent(false);
            var uiThread = new Thread(() =>
            {
                uiDispatcher = Dispatcher.CurrentDispatcher;
                uiReady.Set();
                // Mono's Dispatcher.Run runs one frame shared by the process, which another test
                // may hold, so this dispatcher runs a frame of its own.
                Dispatcher.PushFrame(new DispatcherFrame());
            });
            uiThread.IsBackground = true;
            uiThread.Start();
            uiReady.WaitOne();
            AppCore.UIDispatcher = uiDispatcher;

            try
            {
                int ranOn = 0;
                string[] received = null;
                var delivered = new ManualResetEvent(false);
                // With Calling_Thread the subscriber runs on whatever thread called Publish, so
                // finding it on the UI thread shows that SendCommand moved the publish onto the
                // dispatcher.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(x => { ranOn = Thread.CurrentThread.ManagedThreadId; received = x.CommandLineParameters; delivered.Set(); }, DispatchThread.Calling_Thread);

                // The WCF host calls the service on a thread of its own.
                var wcfThread = new Thread(() => new WelbeLio.CrossProcessCommunication.CrossProcessCommunication().SendCommand(new[] { "NorlaLia.exe", "-solutioncenter" }));
                wcfThread.Start();
                // Join waits only for SendCommand to return; the publish may still be queued on
                // the dispatcher, hence the timed wait below.
                wcfThread.Join();

                Assert.True(delivered.WaitOne(5000));
                Assert.Equal(uiThread.ManagedThreadId, ranOn);
                Assert.Equal(new[] { "NorlaLia.exe", "-solutioncenter" }, received);
            }
            finally
            {
                // Cleared before the shutdown so no later test posts to a dispatcher that has
                // stopped.
                AppCore.UIDispatcher = null;
                uiDispatcher.InvokeShutdown();
            }
        }
    }
}
