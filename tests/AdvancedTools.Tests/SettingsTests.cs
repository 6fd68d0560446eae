/*
 * Runs the advanced-tools settings manager and the service host's command switches inside a Host
 * with audit mode on. The first test saves the same settings twice and expects one change event,
 * the saved value from both GetConfigSetting and Cancel, and a false value from
 * RestoreConfigSetting. The second adds a CreateDisc subkey under the notification gate key and
 * initializes the modules exported in the host's container as the service host. It then publishes
 * the "changeadvancesetting -uninstall" switch and expects the config query to answer true and the
 * gate key to have no subkeys left.
 */
using System.Linq;
using AdvancedToolsAPI;
using Microsoft.Win32;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.VGNotification;
using Xunit;

namespace AdvancedTools.Tests
{
    /// <summary>
    /// The settings file sits in the data folder the Shell32 known-folder call gives (Windows);
    /// in audit mode the settings are kept in memory, which runs here.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void Audit_mode_keeps_saved_settings_in_memory_and_raises_one_change()
        {
            using (var host = new Host())
            {
                host.Audit.On = true;
                var manager = host.GetInstanceOf<IHDDConfigSettingManager>();
                int changes = 0;
                // Counts OnConfigChanged calls; a second save with an equal value must not raise
                // another, so the count stays at 1.
                manager.OnConfigChanged += () => changes++;

                manager.SaveConfigSetting(new HDDConfigSettings { ShowAdvancedDiagnostics = true });
                manager.SaveConfigSetting(new HDDConfigSettings { ShowAdvancedDiagnostics = true });

                Assert.Equal(1, changes);
                Assert.True(manager.GetConfigSetting().ShowAdvancedDiagnostics);
                Assert.True(manager.Cancel().ShowAdvancedDiagnostics);
                // Unlike Cancel, RestoreConfigSetting gives ShowAdvancedDiagnostics false even
                // right after it was saved as true.
                Assert.False(manager.RestoreConfigSetting().ShowAdvancedDiagnostics);
            }
        }

        [Fact]
        public void Service_host_switches_turn_on_pay_as_you_go_and_remove_the_notification_on_uninstall()
        {
            using (var host = new Host())
            {
                host.Audit.On = true;
                using (RegistryKey gate = Registry.CurrentUser.CreateSubKey(VGNotification.GateKey))
                {
                    gate.CreateSubKey("CreateDisc").Close();
                }
                AppCore.HostProcess = VCHostProcess.VCService;
                host.GetInstanceOf<ModuleInitializer>().Initialize(host.Container.GetExports<IModuleInit>());

                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "changeadvancesetting", "-uninstall" } });

                object reply = null;
                // Single throws unless exactly one plug-in replied, and that reply must be the
                // boolean true.
                CrossModuleCommunication<QueryConfigSettingXME>.Ask(new QueryConfigSettingXME(), replies => reply = replies.Single().PluginReply);
                Assert.Equal(true, reply);
                using (RegistryKey gate = Registry.CurrentUser.OpenSubKey(VGNotification.GateKey))
                {
                    Assert.Empty(gate.GetSubKeyNames());
                }
            }
        }
    }
}
