/*
 * These tests cover the notification business part from two sides. The first starts this test
 * assembly as a child process that hosts the plug-in as the tray and waits for its "ready" line.
 * It then connects as the agent over the duplex proxy and checks that a request reaches the tray.
 * It also plays the user's click through the child's standard input and waits for the choice to
 * come back on the callback. The second test reaches the non-public Utility type by reflection and
 * saves a notification during quiet time. It then asks for the resend twice. Parallel runs are off
 * for the whole assembly, so the change the first test makes to AppCore.HostProcess is not seen by
 * another test while it runs.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using NotificationBL.Wcf;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;
using WelbeLio.App;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NotificationBL.Tests
{
    public class NotificationTests
    {
        /// <summary>
        /// The executable is the assembly holding TrayProcess, which is this test assembly, so the
        /// child runs TrayProcess.Main. Standard input and output are redirected so the test can
        /// read its "ready" and "log|" lines and send it "click" lines.
        /// </summary>
        private static Process StartTray()
        {
            string exe = new Uri(typeof(TrayProcess).Assembly.CodeBase).LocalPath;
            // The Mono.Runtime type exists only under Mono. There the assembly is run through the
            // mono launcher with its quoted path as the argument; otherwise it is started
            // directly.
            bool mono = Type.GetType("Mono.Runtime") != null;
            ProcessStartInfo start = new ProcessStartInfo(mono ? "mono" : exe, mono ? "\"" + exe + "\"" : string.Empty)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                WorkingDirectory = Path.GetDirectoryName(exe)
            };
            return Process.Start(start);
        }

        /// <summary>
        /// Returns null when no line arrives within the timeout, so the Assert.Equal that follows
        /// fails instead of blocking the test.
        /// </summary>
        private static string ReadLine(Process process, int timeoutMs)
        {
            Task<string> line = process.StandardOutput.ReadLineAsync();
            return line.Wait(timeoutMs) ? line.Result : null;
        }

        /// <summary>
        /// With UseSynchronizationContext off, callbacks are not posted to the test thread's
        /// synchronization context. OnUserActionSelectedCallback can then set Selected while the
        /// test thread is blocked in WaitOne.
        /// </summary>
        [CallbackBehavior(UseSynchronizationContext = false)]
        private class Requester : INotificationCallback
        {
            public readonly ManualResetEvent Selected = new ManualResetEvent(false);
            public string Result;
            public bool NotShowAgain;

            public void OnUserActionCallback(List<NotificationItemState> itemsState) { }

            /// <summary>
            /// Result and NotShowAgain are written before Selected is set, so they can be read once
            /// WaitOne returns true.
            /// </summary>
            public void OnUserActionSelectedCallback(string result, bool notShowAgain)
            {
                Result = result;
                NotShowAgain = notShowAgain;
                Selected.Set();
            }
        }

        // The toast itself is shown through Dispatcher.Invoke(Action, DispatcherPriority), which
        // Mono's WindowsBase lacks; the request reaching the tray's notification host over
        // NetTcp and the user's choice coming back over the duplex callback run here.
        [Fact]
        public void RequestFromAnotherProcessReachesTrayHostAndTheUsersChoiceComesBack()
        {
            using (Process tray = StartTray())
            {
                try
                {
                    // Waits until the child has initialized its modules and printed "ready", so
                    // the tray's host is open before the proxy connects.
                    Assert.Equal("ready", ReadLine(tray, 60000));
                    AppCore.HostProcess = VCHostProcess.VCAgent;
                    Requester requester = new Requester();

                    NotificationProxy proxy = null;
                    // WaitForEvent fills proxy through the ref argument, and its result is
                    // asserted. The instance context makes the requester the target of the duplex
                    // callbacks.
                    Assert.True(NotificationProxy.WaitForEvent(new InstanceContext(requester), ref proxy));
                    proxy.LaunchControlPanelNotificationAreaIcons();
                    // rundll32 is Windows: the tray logs that it could not start it.
                    Assert.Equal("log|Failed to launch notification area icons control panel.", ReadLine(tray, 60000));

                    // TrayProcess turns this line into NotifyActionResult("Yes", true) on its
                    // shared notification object. The asserts below therefore expect "Yes" and a
                    // not-show-again flag of true.
                    tray.StandardInput.WriteLine("click Yes");
                    Assert.True(requester.Selected.WaitOne(60000));
                    Assert.Equal("Yes", requester.Result);
                    Assert.True(requester.NotShowAgain);
                    proxy.Abort();
                }
                finally
                {
                    // Closing the child's input ends its read loop. If it has not exited within
                    // ten seconds it is killed, so no tray process outlives the test.
                    tray.StandardInput.Close();
                    if (!tray.WaitForExit(10000))
                    {
                        tray.Kill();
                    }
                }
            }
        }

        [Fact]
        public void NotificationSavedDuringQuietTimeIsResentOnceWithItsSettings()
        {
            Type utilityType = typeof(NotificationInformation).Assembly.GetType("NotificationBL.Utility");
            // The true argument lets Activator use a non-public parameterless constructor.
            object utility = Activator.CreateInstance(utilityType, true);
            NotificationInformation saved = new NotificationInformation
            {
                NotificationAPI = "NotifyUserForProblemsAsync",
                PelvovanGateFlag = false,
                Notification = "Problems found",
                Action = "-solutioncenter",
                Type = NotificationType.Info,
                Duration = ToastDuration.UntilUserActs,
                Description = "",
                ItemsState = new List<NotificationItemState> { new NotificationItemState { ProblemId = "P1", ProblemTitle = "Disk" } },
                Displayed = false,
                NotifyTp = NotifyType.Terra
            };
            utilityType.GetMethod("SaveNotificationDuringQuietTime").Invoke(utility, new object[] { saved });

            object[] args = { new List<NotificationInformation>() };
            // Reflection copies ref and out values back into the argument array, so reading
            // args[0] afterwards picks up the list even if the method assigns a new one.
            utilityType.GetMethod("ResendNotificationAfterQuietTime").Invoke(utility, args);
            List<NotificationInformation> resent = (List<NotificationInformation>)args[0];

            Assert.Single(resent);
            Assert.Equal("Problems found", resent[0].Notification);
            Assert.False(resent[0].PelvovanGateFlag);
            // The notification is saved as Info with UntilUserActs and comes back as Information
            // with Fixed. The resend does not simply hand back the saved Type and Duration.
            Assert.Equal(NotificationType.Information, resent[0].Type);
            Assert.Equal(ToastDuration.Fixed, resent[0].Duration);
            Assert.Equal(NotifyType.Terra, resent[0].NotifyTp);
            Assert.Equal("P1", resent[0].ItemsState[0].ProblemId);

            // A second resend with a fresh list yields nothing, so a saved notification is resent
            // only once.
            args[0] = new List<NotificationInformation>();
            utilityType.GetMethod("ResendNotificationAfterQuietTime").Invoke(utility, args);
            Assert.Empty((List<NotificationInformation>)args[0]);
        }
    }
}
