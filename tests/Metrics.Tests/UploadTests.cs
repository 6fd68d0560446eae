/*
 * Writes the CollectData opt-in value under the local machine registry, after setting the agent
 * host process. It expects an upload to be due with "1" and not due with "0", then deletes the
 * key.
 */
using System;
using MetricsImprovementBL;
using Microsoft.Win32;
using WelbeLio.App;
using Xunit;

namespace Metrics.Tests
{
    public class UploadTests
    {
        [Fact]
        public void UploadIsDueOnlyWhenTheUserOptedIn()
        {
            const string optIn = @"SOFTWARE\Sony Corporation\PELVOVAN Improvement";
            Services.Install();
            AppCore.HostProcess = VCHostProcess.VCAgent;
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(optIn))
            {
                key.SetValue("CollectData", "1");
                Assert.True(new MetricsUpload().TimeToUpload(DateTime.Now));
                key.SetValue("CollectData", "0");
                Assert.False(new MetricsUpload().TimeToUpload(DateTime.Now));
            }
            Registry.LocalMachine.DeleteSubKeyTree(optIn, false);
        }
    }
}
