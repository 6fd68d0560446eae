using System;
using NotificationAPI;
using NotificationBL.Wcf;
using WelbeLio.App;
using WelbeLio.Logger;
using WelbeLio.Plugins;

namespace NotificationBL.Tests
{
    /// <summary>
    /// The tray side of the test: the notification plug-in initialized as the tray, which opens
    /// its host. Logged exceptions are written out; an input line "click &lt;button&gt;" is the
    /// user's choice in the action toast, handed to the shared notification object as the
    /// presentation does. Ends when its input closes.
    /// </summary>
    public static class TrayProcess
    {
        private class WrittenLogger : ILogger
        {
            public void Log(string message, Category category, Priority priority)
            {
                if (category == Category.Exception)
                    Console.WriteLine("log|" + message.Split('\n')[0]);
            }

            public void SetLogName(string logName) { }
        }

        public static void Main(string[] args)
        {
            NotificationContainer tray = new NotificationContainer(VCHostProcess.VCSystemTray, new WrittenLogger());
            foreach (IModuleInit module in tray.GetManyInstancesOf<IModuleInit>())
                module.Initialize();
            Console.WriteLine("ready");

            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (line.StartsWith("click "))
                {
                    ((Notification)tray.GetInstanceOf<INotificationBusiness>()).NotifyActionResult(line.Substring(6), true);
                }
            }
        }
    }
}
