/*
 * Tests the knowledge updater against a local HttpListener, and the package class against a local
 * file. The listener answers the service path with the package URL and every other path with fake
 * cabinet bytes, recording each request path. The updater is expected to ask the service, fetch
 * the package, reject it at its signature check and record the next download time in its config
 * file. The second test reads the script list and version from an encrypted knowledge file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Solution.ServiceCore.Helpers;
using Solution.Types.Logger;
using Solution.Updater;
using Xunit;

namespace Solution.Engine.Tests
{
    public class SolutionUpdaterTests
    {
        [Fact]
        public void DownloadedPackageStopsAtItsSignatureCheckAndTheNextRunIsSetAfterAFailure()
        {
            int port = FreePort();
            string root = string.Format("http://127.0.0.1:{0}/", port);
            var requests = new List<string>();
            var listener = new HttpListener();
            listener.Prefixes.Add(root);
            listener.Start();
            // Serves on a pool thread and records each path in arrival order, so the assertions
            // can index the requests.
            Task.Run(() =>
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    requests.Add(context.Request.Url.PathAndQuery);
                    // /svc answers with the package address as its body; any other path gets the
                    // fake package.
                    byte[] body = context.Request.Url.AbsolutePath == "/svc"
                        ? Encoding.UTF8.GetBytes(root + "pkg/KnowledgeStore.cab")
                        : Encoding.UTF8.GetBytes("MSCF package made by the test");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            });
            string config = Path.Combine(ConfigHelper.DataFolder, "SolutionUpdateConfig.xml");
            // With no config on disk, the first request is expected to carry v=0.
            File.Delete(config);

            // Update returns only after its requests, and the listener is stopped after that.
            new SolutionUpdater { Logger = LoggerEx.Instance, ServiceURL = root + "svc" }.Update();
            listener.Stop();

            Assert.StartsWith("/svc?v=0&l=", requests[0]);
            Assert.Equal("/pkg/KnowledgeStore.cab", requests[1]);
            // No versioned cabinet may remain in the knowledge store folder after the failed
            // check.
            Assert.Empty(Directory.GetFiles(ConfigHelper.KnowledgeStoreFolder, "KnowledgeStore.*.cab"));
            var next = DateTime.Parse((string)XDocument.Load(config).Root.Element("Download").Attribute("NextDownloadTime"), System.Globalization.CultureInfo.InvariantCulture);
            // The next download is expected one to eight days ahead. The minute of slack covers
            // the time between Update writing the value and this check.
            Assert.InRange(next, DateTime.Now.AddDays(1).AddMinutes(-1), DateTime.Now.AddDays(8));
        }

        [Fact]
        public void ScriptListComesFromTheDefinitionsOfAnExpandedPackage()
        {
            string knowledgeFile = Path.Combine(Path.GetTempPath(), "KnowledgeStore.test.ttl");
            // Only the subject typed as the Definitions Script class is expected in the script
            // list, not the FixAction, although both have an ActionUri.
            CryptFileHelper.WriteFile(knowledgeFile, @"@prefix sc: <http://sony.com/Terra/0.1/> .
sc:SolutionKnowledge sc:Version 4 .
sc:DiagWifiScript a <http://Terra/Definitions/Script> ; sc:ActionUri ""DiagWifi.ps1"" ; sc:UpdatedInVersion 4 .
sc:FixWifi a sc:FixAction ; sc:ActionUri ""FixWifi.ps1"" .
");
            var package = new KnowledgeAndScripts { KnowledgeFile = knowledgeFile };

            var script = Assert.Single(package.GetScriptList());
            File.Delete(knowledgeFile);

            Assert.Equal("DiagWifi.ps1", script.Filename);
            Assert.Equal(4, script.Version);
            // The package version is read from sc:SolutionKnowledge sc:Version.
            Assert.Equal(4, package.Version);
        }

        /// <summary>
        /// Port 0 makes the system pick a free port. The probe is stopped so HttpListener can bind
        /// that port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
