/*
 * Drives the update plug-in through the test Host. StartUpdatePlugin composes it, sets the
 * system-tray host process and calls Initialize on every IModuleInit export, so the plug-in's
 * subscriptions are live before a test acts. The settings tests use reflection to point the config
 * manager's private file path at the temp folder. They then check the XML written, the default,
 * restore and cancel values, and the reply to a cross-module query. The admin test sets the
 * recorder's download status and waits for the install, which runs in the background.
 */
using System.Diagnostics;
using System.IO;
using System.Reflection;
using DorvoRia;
using MiteVel.Utilities.VCUtilities;
using MiteVelUpdateBL;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using Xunit;

namespace UpdateNetworkUsb.Tests
{
    public class SelfUpdateTests
    {
        private static Host StartUpdatePlugin()
        {
            var host = new Host(typeof(MiteVelUpdateBL.MiteVelUpdateBL));
            // Set before the Initialize loop, so each module initializer sees the tray host.
            AppCore.HostProcess = VCHostProcess.VCSystemTray;
            foreach (IModuleInit init in host.Container.GetExportedValues<IModuleInit>())
                init.Initialize();
            return host;
        }

        [Fact]
        public void Update_settings_are_saved_to_the_file_restored_to_defaults_and_answer_the_setting_query()
        {
            var host = StartUpdatePlugin();
            var manager = (UpdateConfigSettingMgr)host.GetInstanceOf<IMiteVelUpdateConfigSettingManager>();
            // The ProgramData folder comes from the Windows shell; here the file lives in the temp folder.
            string settingFile = Path.Combine(Path.GetTempPath(), "UpdateSetting.config");
            // The file is deleted so GetConfigSetting starts from the missing-file case, which the
            // next assert expects to have self-update on.
            File.Delete(settingFile);
            // _configFile is a private instance field; overwriting it on the manager the container
            // returned sends every later read and save in this test to the temp file.
            typeof(UpdateConfigSettingMgr).GetField("_configFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, settingFile);

            MiteVelUpdateConfigSettings settings = manager.GetConfigSetting();
            Assert.True(settings.EnableSelfUpdate);
            settings.EnableSelfUpdate = false;
            manager.SaveConfigSetting(settings);

            Assert.Contains("<EnableSelfUpdate value=\"false\"", File.ReadAllText(settingFile));
            Assert.Contains("<MiteVelUpdates value=\"true\"", File.ReadAllText(settingFile));
            bool checking = true;
            // The callback takes the first reply as the update plug-in's boolean for this target,
            // which must now be the false just saved.
            CrossModuleCommunication<QueryMiteVelSettingXME>.Ask(new QueryMiteVelSettingXME { EventTarget = "CheckingMiteVelSetting" },
                replies => checking = (bool)replies[0].PluginReply);
            Assert.False(checking);
            // Restore must give the default with self-update on, while Cancel still returns the
            // saved false.
            Assert.True(manager.RestoreConfigSetting().EnableSelfUpdate);
            Assert.False(manager.Cancel().EnableSelfUpdate);
        }

        [Fact]
        public void Admin_host_downloads_then_installs_the_self_update_and_marks_it_in_the_registry()
        {
            var host = StartUpdatePlugin();
            AppCore.HostProcess = VCHostProcess.VCAdmin;
            // The recorder's download status defaults to 6; this test sets it to 5, the value
            // InstallSoftwares returns, and expects the install step to run.
            host.Updater.DownloadResult = 5;
            // CreateSubKey makes sure the parent key exists and closes it at once, and the
            // SelfUpdate subkey is removed so the final check sees only what this run writes.
            Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\Sony Corporation").Close();
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Sony Corporation\VAIO Care\SelfUpdate", false);
            var service = host.GetInstanceOf<MiteVelUpdateBL.Wcf.MiteVelUpdate>();

            service.DownloadAndInstallSelfUpdate();

            var watch = Stopwatch.StartNew();
            // DownloadAndInstallSelfUpdate returns before the work ends, so the test polls every
            // 50 ms for up to 10 seconds; the Installs assert below separates a timeout from
            // success.
            while (host.Updater.Installs == 0 && watch.ElapsedMilliseconds < 10000)
                System.Threading.Thread.Sleep(50);
            Assert.Equal(1, host.Updater.Installs);
            // The bar must have been shown during the update and hidden again by the end.
            Assert.True(host.Progress.WasShown && !host.Progress.IsVisible);
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Sony Corporation\VAIO Care\SelfUpdate"))
                Assert.Equal("1", key.GetValue("SelfUpdate"));
        }

        [Fact]
        public void Settings_written_with_separate_closing_tags_read_back_their_stored_value()
        {
            var host = StartUpdatePlugin();
            var manager = (UpdateConfigSettingMgr)host.GetInstanceOf<IMiteVelUpdateConfigSettingManager>();
            string settingFile = Path.Combine(Path.GetTempPath(), "UpdateSetting.config");
            // The file uses explicit closing tags, and WriteAllText replaces any file an earlier
            // test left, so reading must work with this element form too.
            File.WriteAllText(settingFile, "<?xml version=\"1.0\" encoding=\"utf-8\"?><Configuration><SoftwareUpdateSetting>"
                + "<MiteVelUpdates value=\"true\"></MiteVelUpdates><EnableSelfUpdate value=\"true\"></EnableSelfUpdate>"
                + "</SoftwareUpdateSetting></Configuration>");
            typeof(UpdateConfigSettingMgr).GetField("_configFile", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, settingFile);

            MiteVelUpdateConfigSettings settings = manager.GetConfigSetting();

            Assert.True(settings.MiteVelUpdates);
            Assert.True(settings.EnableSelfUpdate);
        }
    }
}
