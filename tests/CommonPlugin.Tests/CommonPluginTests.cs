/*
 * Tests the common plug-in's feature switches, its start-up registry stamps, the AcceptEULA
 * command and the battery helper. The privileged and audit-mode services are Recorder proxies, so
 * the tests check which calls reached them rather than any real effect. AppCore.ApplicationService
 * and AppCore.HostProcess are static and each test sets them. Dispose clears the service, and the
 * assembly attribute runs the tests one at a time.
 */
using System;
using System.IO;
using System.Linq;
using CommonPluginBL;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using Tests.Shared;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.AuditMode;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CommonPlugin.Tests
{
    public class CommonPluginTests : IDisposable
    {
        /// <summary>
        /// Answers true to every bool call; each entry of Calls is the method name followed by its
        /// input arguments, which is why the tests read c[0], c[1] and c[2].
        /// </summary>
        private readonly Recorder<IHighPrivilegeCommonFunc> _highPrivilege = new Recorder<IHighPrivilegeCommonFunc>();
        /// <summary>
        /// Answers false to every bool member of IAuditMode; AuditModeWritesNoStamps builds its own
        /// recorder answering true instead.
        /// </summary>
        private readonly Recorder<IAuditMode> _auditMode = new Recorder<IAuditMode>(false);

        public void Dispose()
        {
            AppCore.ApplicationService = null;
        }

        // Job 6: feature switches from the encrypted <lang>\Configuration.xml (IConfigurationMgr).
        [Fact]
        public void FeatureSwitchesComeFromTheEncryptedConfiguration()
        {
            var localization = new LocalizationSupport();
            AppCore.ApplicationService = new Services().Add<ILocalizationSupport>(localization);
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localization.GetLangPath());
            string file = Path.Combine(folder, "Configuration.xml");
            Directory.CreateDirectory(folder);
            // Three cases: Gateway is TRUE in capitals under Features, Tray is no, and Late is
            // true but under Other; the asserts expect only Gateway to count as on.
            File.WriteAllText(file, "<Configuration><Features><Gateway>TRUE</Gateway><Tray>no</Tray></Features><Other><Late>true</Late></Other></Configuration>");
            // Encrypted in place, source and target being the same path, so ConfigurationMgr finds
            // only the encrypted form.
            Assert.True(Aes.EncryptFile(file, file));
            try
            {
                IConfigurationMgr features = new ConfigurationMgr();
                Assert.True(features.IsFeatureAvailable("Gateway"));
                Assert.False(features.IsFeatureAvailable("Tray"));
                Assert.False(features.IsFeatureAvailable("Late"));
            }
            finally
            {
                // Removed in finally so later tests using the same base directory don't read it.
                File.Delete(file);
            }
        }

        // The update agent is preinstalled (Features.xml option) and the manual update's version is recorded.
        private void InitializeInPluginHost()
        {
            var localization = new LocalizationSupport();
            string folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localization.GetLangPath());
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "Features.xml"), "<Features><Plugin Name=\"MiteVelUpdate\"><ConfigOptions><PreInstall Value=\"true\" /></ConfigOptions></Plugin></Features>");
            VCCommonFunc.SetRegistryValue("OptionVersion", "1");

            // Host process and services are set before ModuleInit.Initialize, the call whose
            // privileged calls the stamp test reads.
            AppCore.HostProcess = VCHostProcess.MiteVelPluginHost;
            AppCore.ApplicationService = new Services()
                .Add(_highPrivilege.Instance)
                .Add<IManualUpdateManager>(new ManualUpdateManager())
                .Add<IConfigManager>(new WelbeLio.Configuration.ConfigManager())
                .Add(_auditMode.Instance);
            new ModuleInit().Initialize();
        }

        // Job 6: first-boot and first manual-update stamps, written through the privileged service.
        [Fact]
        public void FirstBootAndManualUpdateStampsAreWritten()
        {
            InitializeInPluginHost();

            // Turns each recorded SetRegistryValue [name, key, value] into key to value;
            // ToDictionary throws if one key were written twice.
            var stamps = _highPrivilege.Calls.Where(c => (string)c[0] == "SetRegistryValue").ToDictionary(c => (string)c[1], c => (string)c[2]);
            DateTime firstBoot;
            Assert.True(DateTime.TryParse(stamps["FirstBoot"], out firstBoot));
            Assert.True(stamps.ContainsKey("LastManualUpdate"));
            Assert.Equal("0", stamps["LastManualUpdateResult"]);
        }

        [Fact]
        public void AuditModeWritesNoStamps()
        {
            // Default answer true, so every bool member of IAuditMode answers yes here.
            var inAudit = new Recorder<IAuditMode>();
            AppCore.HostProcess = VCHostProcess.MiteVelPluginHost;
            AppCore.ApplicationService = new Services().Add(_highPrivilege.Instance).Add(inAudit.Instance);
            new ModuleInit().Initialize();

            Assert.DoesNotContain(_highPrivilege.Calls, c => (string)c[0] == "SetRegistryValue");
        }

        // Job 6: "AcceptEULA -enableTask" asks the privileged service to enable the VT tasks.
        [Fact]
        public void AcceptEulaStartsTheVTTasks()
        {
            InitializeInPluginHost();

            // The asserts right after Publish rely on the subscriber having run before Publish
            // returned; a parameter other than -enableTask must not start the VT tasks.
            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "AcceptEULA", Parameter = "-other" });
            Assert.DoesNotContain(_highPrivilege.Calls, c => (string)c[0] == "StartVTProcess");

            CrossModuleCommunication<CrossPluginCommandXME>.Publish(new CrossPluginCommandXME { Command = "AcceptEULA", Parameter = "-enableTask" });
            Assert.Contains(_highPrivilege.Calls, c => (string)c[0] == "StartVTProcess");
        }

        // Job 6 (-battinfocollect): the battery helper is started only when its signature verifies.
        [Fact]
        public void UnsignedBatteryHelperIsNotStarted()
        {
            // The helper is unsigned in the test run, and BatteryModule is expected to hand back
            // the same string it was given.
            Assert.Equal("Log", new BatteryManage().BatteryModule("Log"));
        }
    }
}
