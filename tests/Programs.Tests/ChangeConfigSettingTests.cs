/*
 * These tests run ChangeConfigSetting against an encrypted features.xml in langregion/US/en-US
 * inside the build folder. Each test writes plain XML, encrypts it in place, runs the program and
 * expects exit code 0. It then decrypts the file and checks attributes with XPath. Dispose removes
 * the whole langregion tree, so no file carries over to the next test.
 */
using System;
using System.IO;
using System.Xml;
using MiteVel.Utilities.KeyUtilities;
using Xunit;

namespace Programs.Tests
{
    /// <summary>
    /// ChangeConfigSetting rewrites every encrypted features.xml under langregion beside the program.
    /// </summary>
    public class ChangeConfigSettingTests : IDisposable
    {
        private readonly string _langRegion = Path.Combine(ProgramRunner.Folder, "langregion");
        private readonly string _features;

        public ChangeConfigSettingTests()
        {
            string folder = Path.Combine(_langRegion, "US", "en-US");
            Directory.CreateDirectory(folder);
            _features = Path.Combine(folder, "features.xml");
        }

        public void Dispose()
        {
            Directory.Delete(_langRegion, true);
        }

        private void WriteEncrypted(string xml)
        {
            // The plain XML is written first, and then the file is encrypted onto its own path.
            File.WriteAllText(_features, xml);
            Aes.EncryptFile(_features, _features);
        }

        private XmlDocument ReadDecrypted()
        {
            var stream = new MemoryStream();
            Aes.DecryptFile(_features, ref stream);
            var doc = new XmlDocument();
            doc.Load(stream);
            return doc;
        }

        [Fact]
        public void MetricsSwitchTurnsMetricsOnAndImprovementOff()
        {
            WriteEncrypted("<Features><Feature Name=\"Metrics\" Enabled=\"false\"/><Feature Name=\"MetricsImprovement\" Enabled=\"true\"/><Feature Name=\"History\" Enabled=\"false\"/></Features>");

            // The /Metrics switch should turn Metrics from false to true and MetricsImprovement
            // from true to false, while History stays false.
            Assert.Equal(0, ProgramRunner.Run("ChangeConfigSetting", "/Metrics"));

            XmlDocument doc = ReadDecrypted();
            Assert.Equal("true", doc.SelectSingleNode("//Feature[@Name='Metrics']/@Enabled").Value);
            Assert.Equal("false", doc.SelectSingleNode("//Feature[@Name='MetricsImprovement']/@Enabled").Value);
            Assert.Equal("false", doc.SelectSingleNode("//Feature[@Name='History']/@Enabled").Value);
        }

        [Fact]
        public void DisableUpdateSwitchTurnsTheUpdateOptionOff()
        {
            WriteEncrypted("<Features><Feature Name=\"Metrics\" Enabled=\"true\"/><Feature Name=\"MiteVelUpdate\" Enabled=\"true\"><ConfigOptions><Option Name=\"AutoUpdate\" Value=\"true\"/></ConfigOptions></Feature></Features>");

            // The /disablevaioupdate switch should set the AutoUpdate option's Value from true to
            // false and leave Metrics enabled.
            Assert.Equal(0, ProgramRunner.Run("ChangeConfigSetting", "/disablevaioupdate"));

            XmlDocument doc = ReadDecrypted();
            Assert.Equal("false", doc.SelectSingleNode("//Feature[@Name='MiteVelUpdate']/ConfigOptions/Option/@Value").Value);
            Assert.Equal("true", doc.SelectSingleNode("//Feature[@Name='Metrics']/@Enabled").Value);
        }
    }
}
