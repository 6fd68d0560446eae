/*
 * Saves metrics settings with performance collection off and checks that the config file says
 * RunPerfMonitor False. It then restores the settings and expects collection on again, with the
 * file rewritten to True. The file is deleted before and after so no earlier setting leaks in.
 */
using System.IO;
using MetricsAPI;
using MiteVel.Utilities.VCUtilities;
using PerformanceMonitorBL;
using Xunit;

namespace Metrics.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void MetricsSettingIsSavedToRunPerfMonitorAndRestoredToDefault()
        {
            string file = Path.Combine(VCPathManager.VCProgramDataPath, "Config", "OneClickCareSetting.config");
            File.Delete(file);
            var manager = new MetricsConfigSettingManager();
            try
            {
                manager.SaveConfigSetting(new MetricsConfigSettings { EnablePerfMetricsCollection = false });

                Assert.Contains("<RunPerfMonitor value=\"False\"", File.ReadAllText(file));
                Assert.True(manager.RestoreConfigSetting().EnablePerfMetricsCollection);
                Assert.Contains("<RunPerfMonitor value=\"True\"", File.ReadAllText(file));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
