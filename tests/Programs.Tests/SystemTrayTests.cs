using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.ServiceModel.Description;
using WelbeLio.App;
using WelbeLio.CrossProcessCommunication;
using WelbeLio.WcfHelper;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// The tray's WPF-free parts, taken from VCSystemTray.exe by name: its App and windows name
    /// WPF types, which Mono cannot load.
    /// </summary>
    public class SystemTrayTests
    {
        private static readonly Assembly Tray = Assembly.Load("VCSystemTray");

        [Fact]
        public void TrayIconIsShippedBesideTheProgramAndAsItsResource()
        {
            object resource = Tray.GetType("VCSystemTray.Properties.Resources", true)
                .GetProperty("_256", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);

            Assert.IsType<Icon>(resource);
            using (Icon file = new Icon(Path.Combine(ProgramRunner.Folder, "256.ico")))
            {
                Assert.True(file.Width > 0);
            }
        }

        [Fact]
        public void TrayHostsTheEndpointThatForwardedCommandLinesAddress()
        {
            VCHostProcess before = AppCore.HostProcess;
            // As the tray's ConfigureHost sets it before its default services open the host.
            AppCore.HostProcess = VCHostProcess.VCSystemTray;
            try
            {
                object host = Activator.CreateInstance(Tray.GetType("VCSystemTray.Wcf.CrossProcessCommunicationHost", true), true);
                ServiceEndpoint endpoint = (ServiceEndpoint)typeof(WcfHostBase)
                    .GetProperty("EndPoint", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(host);

                // The address CrossProcessCommunicationProxy sends a second tray's and LaunchHelp's
                // command lines to, not the shell's.
                Assert.Equal(ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>.EndpointAddress(VCHostProcess.VCSystemTray).Uri, endpoint.Address.Uri);
                Assert.NotEqual(ProcessWCFHost<CrossProcessCommunication, ICrossProcessCommunicationContract>.EndpointAddress(VCHostProcess.VCShell).Uri, endpoint.Address.Uri);
            }
            finally
            {
                AppCore.HostProcess = before;
            }
        }
    }
}
