using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Logger;

namespace MessageBL.Tests
{
    /// <summary>
    /// The message plug-in composed with the framework services, as the given host process; the
    /// privileged functions and the notification service of the other processes are doubles.
    /// </summary>
    public class MessageHost : ContainerService
    {
        public readonly PrivilegedFunctions Privileged = new PrivilegedFunctions();
        public readonly List<string> Notified = new List<string>();

        public MessageHost(VCHostProcess hostProcess)
            : base(new CompositionContainer(new AggregateCatalog(
                new AssemblyCatalog(typeof(MessageBLModuleInit).Assembly),
                new TypeCatalog(typeof(WelbeLio.Configuration.ConfigManager), typeof(WelbeLio.Localization.LocalizationService), typeof(WelbeLio.Localization.LocalizationSupport)))))
        {
            AppCore.HostProcess = hostProcess;
            Container.ComposeExportedValue<ILogger>(new BufferedLogger());
            Container.ComposeExportedValue<IHighPrivilegeCommonFunc>(Privileged.Functions);
            Container.ComposeExportedValue<INotification>(new RecordedNotification(Notified));
            AppCore.ApplicationService = this;
        }

        [DllImport("libdl.so.2")]
        private static extern IntPtr dlopen(string file, int mode);

        // The plug-in binds the update agent over COM. Under Mono, Windows' ole32 is the stand-in
        // built beside the tests; loaded once here by its full path, it answers Mono's later lookup.
        static MessageHost()
        {
            string standIn = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "libole32.so");
            if (Type.GetType("Mono.Runtime") != null && File.Exists(standIn))
                dlopen(standIn, 0x102);
        }

        private class RecordedNotification : INotification
        {
            private readonly List<string> _notified;

            public RecordedNotification(List<string> notified) { _notified = notified; }

            public void NotifyUserAsync(bool pelvovanGatePriority, string notification, string action, NotificationType type, ToastDuration duration, string description, NotifyType notifyType)
            {
                lock (_notified) _notified.Add(action);
            }

            public void SetSystemTrayIconAsync(SystemStateIcon iconState) { }
            public void SetSytemTrayIconAnimationAsync(SystemStateIcon iconState, object[] icons, int msStepTime, TrayIconAnimationBehavior behavior) { }
            public void SetSystemTrayTooltipAsync(string tooltip) { }
        }
    }

    /// <summary>
    /// The service's privileged functions as the message plug-in uses them: the model name and
    /// registry writes; other calls are not expected.
    /// </summary>
    public class PrivilegedFunctions : RealProxy
    {
        public readonly Dictionary<string, string> Registry = new Dictionary<string, string>();

        public PrivilegedFunctions() : base(typeof(IHighPrivilegeCommonFunc)) { }

        public IHighPrivilegeCommonFunc Functions { get { return (IHighPrivilegeCommonFunc)GetTransparentProxy(); } }

        public override IMessage Invoke(IMessage msg)
        {
            IMethodCallMessage call = (IMethodCallMessage)msg;
            object[] args = call.Args;
            switch (call.MethodName)
            {
                case "GetModelName":
                    args[0] = "VPCTEST1";
                    return new ReturnMessage(true, args, args.Length, call.LogicalCallContext, call);
                case "SetRegistryValue":
                    lock (Registry) Registry[(string)args[0]] = (string)args[1];
                    return new ReturnMessage(true, args, args.Length, call.LogicalCallContext, call);
                default:
                    return new ReturnMessage(new NotSupportedException(call.MethodName), call);
            }
        }
    }
}
