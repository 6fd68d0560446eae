/*
 * Tests the agent's network diagnostics logic against the real current-user registry and the
 * static AppCore state manager. Each test first sets the agent as host process and installs a new
 * state manager, so no lock is held when it starts. It then builds the diagnostics object without
 * its constructor. The proxy test rewrites the user's Internet Settings key, and the auto-fix
 * tests check the returned error code and who holds the repair lock afterwards.
 */
using System.Runtime.Serialization;
using Microsoft.Win32;
using NetworkDiagnosticsAPI;
using WelbeLio.App;
using WelbeLio.StateManager;
using Xunit;

namespace UpdateNetworkUsb.Tests
{
    public class NetworkDiagnosticsTests
    {
        private const string InternetSettings = @"Software\Microsoft\Windows\CurrentVersion\Internet Settings";

        /// <summary>
        /// The agent's diagnostics object without its constructor, which opens the Windows WLAN,
        /// device and registry-notification handles.
        /// </summary>
        private static NetworkDiagnosticsBL.NetworkDiagnosticsBL AgentDiagnostics()
        {
            AppCore.HostProcess = VCHostProcess.VCAgent;
            AppCore.StateManager = new StateManager();
            // GetUninitializedObject runs no constructor and leaves every field at its default, so
            // only methods that do not use the skipped handles can be called.
            return (NetworkDiagnosticsBL.NetworkDiagnosticsBL)FormatterServices.GetUninitializedObject(typeof(NetworkDiagnosticsBL.NetworkDiagnosticsBL));
        }

        [Fact]
        public void Proxy_toggle_switches_the_manual_proxy_in_the_user_registry_and_keeps_its_address()
        {
            // Deleting the whole tree, with false so a missing key is not an error, leaves only
            // the two values written below.
            Registry.CurrentUser.DeleteSubKeyTree(InternetSettings, false);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(InternetSettings))
            {
                key.SetValue("ProxyServer", "proxy.example:8080");
                key.SetValue("ProxyEnable", 1, RegistryValueKind.DWord);
            }
            var diagnostics = AgentDiagnostics();
            Assert.True(diagnostics.IsProxySettingsEnabled());

            Assert.True(diagnostics.DisableProxySettings());

            Assert.False(diagnostics.IsProxySettingsEnabled());
            // ProxyServer is still there after the disable, so turning the proxy back on needs
            // only the flag.
            Assert.True(diagnostics.IsProxyAddressSet());
            // The int cast throws if ProxyEnable is missing or not a DWORD, so this also checks
            // that disabling writes zero and does not delete the value.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(InternetSettings))
                Assert.Equal(0, (int)key.GetValue("ProxyEnable"));

            Assert.True(diagnostics.EnableProxySettings());
            Assert.True(diagnostics.IsProxySettingsEnabled());
        }

        [Fact]
        public void Auto_fix_stops_with_the_code_of_the_service_that_did_not_start_and_frees_the_repair_lock()
        {
            var diagnostics = AgentDiagnostics();

            // Where the test runs, starting the DHCP service fails; the method must return that
            // step's code and release the repair lock it took.
            long result = diagnostics.AutoFixNetworkIssues();

            Assert.Equal(ErrorCode.StartDHCPServiceFailed, result);
            Assert.False(AppCore.StateManager.IsLocked(LockType.RepairActionRelated));
        }

        [Fact]
        public void Auto_fix_refused_the_repair_lock_leaves_it_with_the_repair_that_holds_it()
        {
            var diagnostics = AgentDiagnostics();
            object otherRepair = new object();
            // Another owner takes the repair lock first, so AutoFixNetworkIssues is refused and
            // must return ConnectToInternetFailed and leave the lock held. The test then releases
            // the lock so later tests start unlocked.
            Assert.True(AppCore.StateManager.RequestLock(otherRepair, LockType.RepairActionRelated));

            long result = diagnostics.AutoFixNetworkIssues();

            Assert.Equal(ErrorCode.ConnectToInternetFailed, result);
            Assert.True(AppCore.StateManager.IsLocked(LockType.RepairActionRelated));
            AppCore.StateManager.ReleaseLock(LockType.RepairActionRelated);
        }
    }
}
