/*
 * Checks that BufferedLogger, once registered as the ILogger, holds low-priority entries in
 * memory. A high-priority entry then writes both entries to the file named by SetLogName.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using WelbeLio.Logger;
using Xunit;

namespace WelbeLio.Core.Tests
{
    public class LoggerTests
    {
        [Fact]
        public void RegisteredLoggerWritesBufferedAndUrgentEntriesToTheNamedLogInProgramData()
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(BufferedLogger).Assembly));
            // The logger is exported under its own class, so that same instance is added as the
            // ILogger export before ILogger is resolved.
            AttributedModelServices.ComposeExportedValue<ILogger>(container, container.GetExportedValue<BufferedLogger>());
            var logger = container.GetExportedValue<ILogger>();
            var logName = "WelbeLio.Core.Tests." + Guid.NewGuid().ToString("N") + ".log";
            var logFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Sony Corporation", "PELVOVAN Care", logName);

            try
            {
                logger.SetLogName(logName);
                logger.Log("plugin loaded", Category.Debug, Priority.Low);
                // The low-priority entry is still buffered, so no file exists yet.
                Assert.False(File.Exists(logFile));

                logger.Log("plugin failed", Category.Exception, Priority.High);

                var lines = File.ReadAllLines(logFile);
                // Each line ends with category, priority and message joined by colons, and the
                // buffered entry comes first.
                Assert.EndsWith(":Category-Debug:Priority-Low:plugin loaded", lines[0]);
                Assert.EndsWith(":Category-Exception:Priority-High:plugin failed", lines[1]);
            }
            finally
            {
                File.Delete(logFile);
            }
        }
    }
}
