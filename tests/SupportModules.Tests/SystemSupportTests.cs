/*
 * Hosts SystemInformationBL and publishes the -checksysteminfo and -versionsave parameters on the
 * cross-module channel. It then reads the system information XML and the version list, which the
 * module is expected to have written by the time Publish returns.
 */
using System.IO;
using MiteVel.Utilities.VCUtilities;
using SystemSupportBL;
using WelbeLio.App;
using WelbeLio.PubSub;
using Xunit;

namespace SupportModules.Tests
{
    public class SystemSupportTests
    {
        [Fact]
        public void Checksysteminfo_saves_the_gathered_information_and_versionsave_lists_the_plugins()
        {
            // Creates the SystemInfo folder with forward slashes and a trailing slash.
            Directory.CreateDirectory((VCPathManager.VCProgramDataPath + @"Localsite\SystemInfo").Replace('\\', '/') + "/");
            var host = new Host(typeof(SystemInformationBL), VCHostProcess.VCShell);

            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-checksysteminfo", "-versionsave" } });

            string xml = File.ReadAllText(VCPathManager.VCProgramDataPath + @"Localsite\SystemInfo\SystemInformation.xml");
            Assert.Contains("<Modelname>AB-12C</Modelname>", xml);
            // The cache memory field is expected as n/a in this environment.
            Assert.Contains("<Cachememory>n/a</Cachememory>", xml);
            string versions = File.ReadAllText(VCPathManager.VCProgramDataPath + "MiteVelVersionInfo.txt");
            Assert.Contains("SystemSupportBL.dll", versions);
        }
    }
}
