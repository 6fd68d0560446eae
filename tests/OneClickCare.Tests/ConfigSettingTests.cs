/*
 * These tests cover the schedule and disk-clean setting managers. Each test runs in a new
 * temporary folder that is made the current directory, so anything the managers store by relative
 * path lands there and is deleted afterwards. The "AppCore" collection places this class with
 * OneClickCareTests, so xUnit does not run the two classes at the same time.
 */
using System;
using System.IO;
using System.Linq;
using OneClickCareAPI;
using OneClickCareBL;
using Xunit;

namespace OneClickCare.Tests
{
    [Collection("AppCore")]
    public class ConfigSettingTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder from the
        /// Guid.
        /// </summary>
        private readonly string _root = Path.Combine(Path.GetTempPath(), "occcfg-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Captured before the constructor changes the current directory, so Dispose can put it
        /// back.
        /// </summary>
        private readonly string _cwd = Environment.CurrentDirectory;

        public ConfigSettingTests()
        {
            Directory.CreateDirectory(_root);
            Environment.CurrentDirectory = _root;
        }

        public void Dispose()
        {
            // The current directory is moved off the temporary folder before that folder is
            // deleted, because a directory in use may not be removable.
            Environment.CurrentDirectory = _cwd;
            Directory.Delete(_root, true);
        }

        // Job 3: schedule settings (01.5.2) saved, cancelled back to the saved ones, restored to defaults.
        [Fact]
        public void ScheduleSettingsAreSavedCancelledAndRestored()
        {
            var manager = new OCCConfigSettingManager();
            var settings = manager.GetConfigSetting();
            settings.EnableRunStatusCheck = true;
            settings.OptionOneRunDay = 3;
            settings.OptionInterval = ScheduleInterval.Monthly;
            settings.EnablePerfMonitor = false;
            manager.SaveConfigSetting(settings);

            // A separate manager's Cancel still returns the saved values, which shows they were
            // stored and not just kept in the first manager's object.
            var reread = new OCCConfigSettingManager().Cancel();
            Assert.True(reread.EnableRunStatusCheck);
            Assert.Equal(3, reread.OptionOneRunDay);
            Assert.Equal(ScheduleInterval.Monthly, reread.OptionInterval);

            // RestoreConfigSetting returns the defaults, yet GetConfigSetting still reads 3
            // afterwards. The restored values are handed back but not saved in place of the stored
            // ones.
            var defaults = manager.RestoreConfigSetting();
            Assert.Equal(new OCCConfigSettings().OptionOneRunDay, defaults.OptionOneRunDay);
            Assert.Equal(3, manager.GetConfigSetting().OptionOneRunDay);
        }

        // Job 3: the disk-clean locations (01.5.4) decide what the cleaner empties.
        [Fact]
        public void SavedDiskLocationsChooseTheCleanerFolders()
        {
            var manager = new DiskConfigSettingManager();
            var settings = new DiskConfigSettings();
            settings.TempWinFiles = true;
            settings.ChromeCache = false;
            settings.IECache = false;
            settings.FFCache = false;
            settings.SafariCache = false;
            // With only TempWinFiles enabled, CleanerFolders must yield exactly the system
            // temporary path and no browser cache folders.
            manager.SaveConfigSetting(settings);

            var folders = new OneClickCareBL.OneClickCare().CleanerFolders().ToList();
            Assert.Equal(new[] { Path.GetTempPath() }, folders);
        }
    }
}
