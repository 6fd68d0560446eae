using System.IO;
using AdvancedToolsBL.Wcf;
using WelbeLio.App;
using WelbeLio.StateManager;
using Xunit;

namespace AdvancedTools.Tests
{
    /// <summary>
    /// The launchers hand their program to the admin service (a named pipe on Windows); its
    /// service class runs here in-process.
    /// </summary>
    public class LauncherTests
    {
        [Fact]
        public void Admin_service_runs_the_program_in_its_folder_waits_and_frees_the_launch_lock()
        {
            using (var host = new Host())
            {
                Assert.True(AppCore.StateManager.RequestLock(this, LockType.ResourceLock));

                bool started = new Tools().LaunchProgramByVCAdmin("/bin/sh", "-c \"echo done > launched.txt\"", host.Folder, true);

                Assert.True(started);
                Assert.Equal("done", File.ReadAllText(Path.Combine(host.Folder, "launched.txt")).Trim());
                Assert.False(AppCore.StateManager.IsLocked(LockType.ResourceLock));
            }
        }
    }
}
