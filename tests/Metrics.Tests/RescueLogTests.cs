/*
 * Places two XML files in the rescue log folder under roaming application data, runs the rescue
 * metrics module, and publishes a command line holding -VCRAUTOLOG. Only the file with the -vcr
 * name is expected to yield entries, one per item, with its version element in the application ID.
 * Every XML file in the folder is expected gone, and the handled switch blanked.
 */
using System;
using System.IO;
using System.Linq;
using WelbeLio.App;
using WelbeLio.KnownPath;
using WelbeLio.PubSub;
using Xunit;

namespace Metrics.Tests
{
    public class RescueLogTests
    {
        [Fact]
        public void VcrAutoLogTurnsRescueLogsIntoMetricEntries()
        {
            var log = new CapturedLog();
            Services.Install(new KnownPathManager(), HighPrivilege.Create(), log);
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string folder = Path.Combine(appData, "Sony Corporation", "PELVOVAN Care Rescue", "log", "vilog");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "3-11-2012-vcr.xml"),
                "<log><version>2</version><event><item name=\"Backup\"/><item name=\"Restore\"/></event></log>");
            File.WriteAllText(Path.Combine(folder, "notes.xml"), "<log><event><item name=\"Skipped\"/></event></log>");

            new VCRescueMetricsBL.ModuleInit().Initialize();
            var xme = new CommandLineParametersXME { CommandLineParameters = new[] { "-VCRAUTOLOG" } };
            CrossModuleCommunication<CommandLineParametersXME>.Publish(xme);

            // ExtensionKeys[0] carries each item's name attribute, in file order.
            Assert.Equal(new[] { "Backup", "Restore" }, log.Vcr.Select(e => e.ExtensionKeys[0]).ToArray());
            Assert.All(log.Vcr, e => Assert.Equal("PELVOVAN Care Rescue 2", e.ApplicationID));
            Assert.Empty(Directory.GetFiles(folder, "*.xml"));
            Assert.Equal(string.Empty, xme.CommandLineParameters[0]);
        }
    }
}
