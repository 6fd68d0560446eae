/*
 * Tests the battery charge collector against a charge log written into the Host's fresh working
 * folder, and reads battery health through the plug-in over a real TCP channel to an in-process
 * privileged service. The collector tests find BattRemainingCharge.xml only through the Host's
 * working folder, so each must run inside a Host. The second test puts Configuration.xml beside
 * the program and deletes it in a finally block; the first test relies on that file being absent,
 * which holds because Host.cs turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using BatteryCheckBL;
using Charge = BatteryCheckBL.BatteryType;
using WelbeLio.HighPrivilegeCommonFunc;
using Xunit;

namespace AdvancedTools.Tests
{
    public class BatteryTests
    {
        [Fact]
        public void Charge_log_gives_hourly_points_from_midnight_and_the_high_charge_ratio()
        {
            // Host makes the fresh folder the current directory, so the relative log path the
            // collector reads resolves to the file created here.
            using (var host = new Host())
            {
                // Newest sample first, as the collector writes them; 00:30 was not collected.
                host.Create("BattRemainingCharge.xml",
                    "<RootNode version=\"1.0\"><RSOC appName=\"PELVOVAN Care\"><RsocInternal>" +
                    "<RsocInfo Date=\"2026/12/01\" Time=\"01:00:00\" Charge=\"90\"/>" +
                    "<RsocInfo Date=\"2026/12/01\" Time=\"00:45:00\" Charge=\"85\"/>" +
                    "<RsocInfo Date=\"2026/12/01\" Time=\"00:15:00\" Charge=\"30\"/>" +
                    "<RsocInfo Date=\"2026/12/01\" Time=\"00:00:00\" Charge=\"20\"/>" +
                    "</RsocInternal></RSOC></RootNode>");
                var collect = new RsocDataCollect();

                // The expected points are the 00:00 and 01:00 charges, oldest first, although the
                // log lists newest first; the 00:15 and 00:45 samples add no point.
                Assert.Equal(new List<double> { 20, 90 }, collect.GetRSOCDataInfo(Charge.Internal));
                Assert.Equal(50, collect.GetHighRSOCRatio(Charge.Internal));
                Assert.Equal("2026/12/01", collect.GetFirstNodeDate(Charge.Internal));
                // The log has only an internal section, so the external query comes back empty
                // rather than failing.
                Assert.Empty(collect.GetRSOCDataInfo(Charge.External));
            }
        }

        [Fact]
        public void A_collect_interval_over_one_hour_gives_no_hourly_points()
        {
            // The interval is read from Configuration.xml beside the program; two hours is fewer
            // than one sample per hour.
            string config = AppDomain.CurrentDomain.BaseDirectory + "Configuration.xml";
            // 7200000 milliseconds is two hours; this file is read from the program's base folder,
            // not from the Host folder.
            File.WriteAllText(config, "<Configuration><RSOCCollectTimeInterval value=\"7200000\"/></Configuration>");
            try
            {
                using (var host = new Host())
                {
                    host.Create("BattRemainingCharge.xml",
                        "<RootNode version=\"1.0\"><RSOC appName=\"PELVOVAN Care\"><RsocInternal>" +
                        "<RsocInfo Date=\"2026/12/01\" Time=\"04:00:00\" Charge=\"90\"/>" +
                        "<RsocInfo Date=\"2026/12/01\" Time=\"02:00:00\" Charge=\"60\"/>" +
                        "<RsocInfo Date=\"2026/12/01\" Time=\"00:00:00\" Charge=\"20\"/>" +
                        "</RsocInternal></RSOC></RootNode>");

                    Assert.Empty(new RsocDataCollect().GetRSOCDataInfo(Charge.Internal));
                }
            }
            finally
            {
                // Deleted even when an assertion fails, or later collector tests would read the
                // two-hour interval.
                File.Delete(config);
            }
        }

        /// <summary>
        /// Hosting a given service instance in WCF needs single instance mode; this subclass only
        /// adds that attribute.
        /// </summary>
        [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
        private class Service : PrivilegedService
        {
        }

        [Fact]
        public void Battery_health_crosses_the_privileged_service_contract()
        {
            var service = new Service();
            service.Health[WelbeLio.HighPrivilegeCommonFunc.BatteryType.Internal] = BatterHealthStatusEnum.Good;
            service.Health[WelbeLio.HighPrivilegeCommonFunc.BatteryType.External] = BatterHealthStatusEnum.END_OF_LIFE;
            // A fixed local port: Open fails if anything else already listens on it.
            var address = new Uri("net.tcp://localhost:47316/AdvancedTools.Tests/HighPrivilegeCommonFunc");
            var serviceHost = new ServiceHost(service);
            serviceHost.AddServiceEndpoint(typeof(IHighPrivilegeCommonFunc), new NetTcpBinding(), address);
            serviceHost.Open();
            try
            {
                var channel = new ChannelFactory<IHighPrivilegeCommonFunc>(new NetTcpBinding(), new EndpointAddress(address)).CreateChannel();
                // The channel is passed as the privileged service, so the plug-in's import gets it
                // instead of Host's own object and each call crosses the contract.
                using (var host = new Host(channel, new Type[0]))
                {

                    var health = host.GetInstanceOf<AdvancedToolsAPI.IHardwareDiagnostic>().GetBatteryHealth();

                    Assert.Equal(BatterHealthStatusEnum.GOOD, health[WelbeLio.HighPrivilegeCommonFunc.BatteryType.INTERNAL]);
                    Assert.Equal(BatterHealthStatusEnum.Critical, health[WelbeLio.HighPrivilegeCommonFunc.BatteryType.EXTERNAL]);
                }
            }
            finally
            {
                // Closed in finally so the port is free for later runs.
                serviceHost.Close();
            }
        }
    }
}
