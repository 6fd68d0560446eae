/*
 * Logs two items through a metrics object, saving after each, then reads the metrics file back and
 * checks that both actions sit under one application entry. Reading decrypts the file with the AES
 * helper and unzips the result through the class's private UnzipString. The file is deleted before
 * and after the test so no earlier entries count.
 */
using System;
using System.IO;
using System.Reflection;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using Xunit;

namespace Metrics.Tests
{
    public class MetricsFileTests
    {
        [Fact]
        public void LoggedItemsAreMergedIntoTheEncryptedMetricsFile()
        {
            Services.Install();
            File.Delete(VCPathManager.MetricsFilePath);
            try
            {
                var metrics = new MetricsMethod.MetricsMethod();
                metrics.Initialize("Tool", "6.4.0.4", "US", "en-US");
                metrics.LogItem("Tool", "Hub", "Open", "OK");
                Assert.True(metrics.UpdateMetrics());
                metrics.LogItem("Tool", "Hub", "Close", "OK");
                Assert.True(metrics.UpdateMetrics());

                string xml = Read(VCPathManager.MetricsFilePath);
                Assert.Contains("<Information>", xml);
                Assert.Equal(1, Count(xml, "AppName=\"Tool\" version=\"6.4.0\""));
                Assert.Contains("Action=\"Open\"", xml);
                Assert.Contains("Action=\"Close\"", xml);
            }
            finally
            {
                File.Delete(VCPathManager.MetricsFilePath);
            }
        }

        private static string Read(string path)
        {
            string zipped = Aes.CreateAESEncryptionObject().Decrypt(File.ReadAllText(path));
            MethodInfo unzip = typeof(MetricsMethod.MetricsMethod).GetMethod("UnzipString", BindingFlags.NonPublic | BindingFlags.Static);
            return (string)unzip.Invoke(null, new object[] { zipped });
        }

        private static int Count(string text, string part)
        {
            // Removing every occurrence shortens the text by count × part length, so dividing
            // gives the count; for example "abab" with "ab" gives (4 − 0) / 2 = 2.
            return (text.Length - text.Replace(part, string.Empty).Length) / part.Length;
        }
    }
}
