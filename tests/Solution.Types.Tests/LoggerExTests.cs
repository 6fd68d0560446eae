/*
 * Checks that LoggerEx writes only when the Logging feature is enabled and the registry filter
 * admits the message's category. The test writes an encrypted Features.xml enabling Logging and
 * sets LoggingFilter under the key LoggerEx reads. It then runs LogInFreshDomain in a new
 * AppDomain, so LoggerEx reads those settings afresh. After unloading the domain and removing both
 * settings, it reads the process log from BufferedLogger's log folder.
 */
using System;
using System.ComponentModel.Composition.Hosting;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using Solution.Types.Logger;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.Logger;
using Xunit;

namespace Solution.Types.Tests
{
    /// <summary>
    /// LoggerEx reads its switch once per process, so the logging side runs in a fresh AppDomain.
    /// </summary>
    public class LoggerExTests
    {
        /// <summary>
        /// Private fields are read by reflection, so the test uses the same key and folder as the
        /// code. If either field is renamed, the type initializer throws.
        /// </summary>
        private static readonly string SettingsKey = (string)typeof(LoggerEx).GetField("RegistrySubKeyMitevel", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        private static readonly string LogFolder = (string)typeof(BufferedLogger).GetField("_logFolder", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static void LogInFreshDomain()
        {
            // The marker crosses the domain boundary through SetData and GetData, since a
            // DoCallBack target takes no arguments.
            string marker = (string)AppDomain.CurrentDomain.GetData("marker");
            // Statics are per AppDomain, so the new domain needs its own application service, here
            // with LocalizationSupport.
            AppCore.ApplicationService = new ContainerService(new CompositionContainer(new TypeCatalog(typeof(LocalizationSupport))));

            // With the filter value set below, Scheduler is expected to be written and
            // INFERENCE_TRACE dropped.
            LoggerEx.Instance.Error("kept-{0}", LoggerEx.LoggingFilter.Scheduler, marker);
            LoggerEx.Instance.Error("dropped-{0}", LoggerEx.LoggingFilter.INFERENCE_TRACE, marker);
        }

        [Fact]
        public void FeatureSwitchAndRegistryFilterGateTheLog()
        {
            string langRegion = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "LangRegion");
            string features = Path.Combine(langRegion, "US", "en-US", "Features.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(features));
            File.WriteAllText(features, "<Features><Plugin Name=\"Logging\" Enabled=\"true\"/></Features>");
            // Encrypts the file onto itself, replacing the plain text.
            Aes.EncryptFile(features, features);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(SettingsKey))
            {
                key.SetValue("LoggingFilter", 0x10);
            }
            string marker = Guid.NewGuid().ToString("N");
            // Reusing this domain's setup keeps the same base directory, so the new domain finds
            // LangRegion beside the test binaries.
            AppDomain domain = AppDomain.CreateDomain("LoggerEx", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                domain.SetData("marker", marker);
                domain.DoCallBack(LogInFreshDomain);
            }
            finally
            {
                // Cleanup runs in finally, so the registry value and LangRegion folder are removed
                // even if the callback throws; the domain is unloaded first.
                AppDomain.Unload(domain);
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(SettingsKey, true))
                {
                    key.DeleteValue("LoggingFilter");
                }
                Directory.Delete(langRegion, true);
            }

            // The log file is named after the process, which both domains share. The GUID marker
            // ties the lines to this run.
            string log = File.ReadAllText(Path.Combine(LogFolder, Process.GetCurrentProcess().ProcessName + ".log"));
            Assert.Contains("kept-" + marker, log);
            Assert.DoesNotContain("dropped-" + marker, log);
        }
    }
}
