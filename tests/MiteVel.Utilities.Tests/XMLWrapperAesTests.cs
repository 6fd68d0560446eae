/*
 * Exercises XMLWrapper, the Aes file helpers, HTMLReport's index update, the signature checks and
 * XsdValidation on small files. Each test gets its own temporary folder, created in the
 * constructor and deleted with its contents in Dispose, and PathOf builds paths inside it.
 * XMLWrapper acts as a cursor over one shared document. Finding or adding a child moves to, or
 * returns a view of, the same document, and edits made through any view are saved by the root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using MiteVel.Utilities;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.App;
using Xunit;

namespace MiteVel.Utilities.Tests
{
    public class XMLWrapperAesTests : IDisposable
    {
        /// <summary>
        /// A GUID in the name keeps concurrent or leftover folders apart.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "mitevel-utilities-" + Guid.NewGuid().ToString("N"));

        public XMLWrapperAesTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            Directory.Delete(_folder, true);
        }

        private string PathOf(string name)
        {
            return Path.Combine(_folder, name);
        }

        // The message store as MessageBL keeps it: decrypt, load, edit a node, save, encrypt in place.
        [Fact]
        public void EncryptedMessageStoreRoundTripsAnEdit()
        {
            string store = PathOf("Message.xml");
            File.WriteAllText(store, "<Messages><ImportantInformation><Message VUMsgId=\"7\" Content=\"Caf\u00e9 \u65e5\u672c\" Read=\"False\" /></ImportantInformation></Messages>", Encoding.UTF8);
            // Source and destination are the same path, so the file is encrypted in place, and its
            // text then no longer contains the plain element names.
            Assert.True(Aes.EncryptFile(store, store, Encoding.UTF8));
            Assert.DoesNotContain("Message", File.ReadAllText(store));

            string content = string.Empty;
            Assert.True(Aes.DecryptFileToString(store, ref content, Encoding.UTF8));
            XMLWrapper messageXML = new XMLWrapper();
            Assert.True(messageXML.LoadXml(content));
            // The node reached through FindChild and FirstChild belongs to messageXML's document,
            // so the attribute change is what SaveXmlForUpdate writes.
            XMLWrapper messageNode = messageXML.FindChild("ImportantInformation").FirstChild();
            messageNode.UpdateAttribute("Read", "True");
            // The save writes plain XML, so the file is encrypted again before the reread.
            Assert.True(messageXML.SaveXmlForUpdate(store));
            Assert.True(Aes.EncryptFile(store, store, Encoding.UTF8));

            string reread = string.Empty;
            Assert.True(Aes.DecryptFileToString(store, ref reread, Encoding.UTF8));
            XMLWrapper again = new XMLWrapper();
            Assert.True(again.LoadXml(reread));
            XMLWrapper message = again.FindChild("ImportantInformation").GetChild(0);
            Assert.Equal("True", message.GetAttrValue("Read"));
            // The accented and CJK characters survive both encryption passes because every step
            // uses UTF-8.
            Assert.Equal("Caf\u00e9 \u65e5\u672c", message.GetAttrValue("Content"));
        }

        // HTMLReport.LoadCulture loads the file, then passes the path to LoadXml; the file must stay loaded.
        [Fact]
        public void FailedLoadXmlKeepsTheLoadedDocument()
        {
            string culture = PathOf("startup_content.xml");
            File.WriteAllText(culture, "<content><indexHTML><item key=\"title\" value=\"Report\" /></indexHTML></content>");
            XMLWrapper xml = new XMLWrapper();
            Assert.True(xml.LoadXmlFile(culture));
            // Given a path instead of XML text, LoadXml fails, and the test expects the document
            // from LoadXmlFile to remain.
            Assert.False(xml.LoadXml(culture));
            XMLWrapper html = xml.FindChild("indexHTML");
            Assert.Equal(1, html.NumChildren);
            Assert.Equal("Report", html.GetChild(0).GetAttrValue("value"));
        }

        // CollectPOTDataXML adds a session under TimeInfo and saves while its cursor is on the new node.
        [Fact]
        public void SaveFromADeepCursorWritesTheWholeDocument()
        {
            string log = PathOf("TimeRemain.xml");
            File.WriteAllText(log, "<RootNode version=\"1.0\"><TimeInfo><TimeLength StartUpDate=\"old\" /></TimeInfo></RootNode>");
            XMLWrapper xmlwrap = new XMLWrapper();
            Assert.True(xmlwrap.LoadXmlFile(log));
            Assert.True(xmlwrap.FindChild2("TimeInfo"));
            // The new session goes before the existing one, and FindChild2 then moves the cursor
            // to the first TimeLength, which is the new node.
            xmlwrap.NewChildToFirst("TimeLength", "");
            xmlwrap.FindChild2("TimeLength");
            xmlwrap.AddAttribute("StartUpDate", "new");
            XMLWrapper powerOn = xmlwrap.NewChild("PowerOnTime", "");
            // The new PowerOnTime node has no such child, so the search fails and the attribute is
            // expected to land on PowerOnTime itself.
            Assert.False(powerOn.FindChild2("PowerOnTime"));
            powerOn.AddAttribute("AwakeTime", "5");
            // Although the cursor is two levels down when saving, the file still keeps the root
            // with its version and both sessions, new one first.
            Assert.True(xmlwrap.SaveXml(log));

            XmlDocument saved = new XmlDocument();
            saved.Load(log);
            Assert.Equal("1.0", saved.DocumentElement.GetAttribute("version"));
            XmlNodeList sessions = saved.SelectNodes("/RootNode/TimeInfo/TimeLength");
            Assert.Equal(2, sessions.Count);
            Assert.Equal("new", sessions[0].Attributes["StartUpDate"].Value);
            Assert.Equal("5", sessions[0].SelectSingleNode("PowerOnTime/@AwakeTime").Value);
            Assert.Equal("old", sessions[1].Attributes["StartUpDate"].Value);
        }

        // MetricsMethod.DeleteOldNodes clears child i and reads the next one at the same index.
        [Fact]
        public void ClearOnAChildRemovesItFromItsParent()
        {
            XMLWrapper rep = new XMLWrapper();
            Assert.True(rep.LoadXml("<root><Log><LogInfo Date=\"old\" /><LogInfo Date=\"new\" /></Log></root>"));
            rep.FirstChild2();
            // After FirstChild2 the cursor is on Log; clearing its first LogInfo drops the count
            // from 2 to 1 and moves the newer entry to index 0.
            rep.GetChild(0).Clear();
            Assert.Equal(1, rep.NumChildren);
            Assert.Equal("new", rep.GetChild(0).GetAttrValue("Date"));
        }

        // The HTML report index keeps IDs below 25, shifts them up and puts the new report first.
        [Fact]
        public void HtmlIndexUpdateDropsOldestAndPutsNewReportFirst()
        {
            string index = PathOf("index.xml");
            File.WriteAllText(index, "<reports><report ID=\"1\"><file_name>a.html</file_name></report><report ID=\"24\"><file_name>b.html</file_name></report><report ID=\"25\"><file_name>c.html</file_name></report></reports>");
            // HTMLReport gets no services here: every lookup returns default or an empty list.
            AppCore.ApplicationService = new NoServices();
            XMLWrapper xmlOCC = new XMLWrapper();

            // Trace: the IDs start as 1, 24 and 25. ID 25 (c.html) is dropped, 24 becomes 25, 1
            // becomes 2, and new.html takes ID 1, giving three reports.
            Assert.True(new HTMLReport().UpdateHTMLIndex(index, "new.html", "1.0", "en-US", "today", ref xmlOCC));

            XmlDocument saved = new XmlDocument();
            saved.Load(index);
            XmlNodeList reports = saved.SelectNodes("/reports/report");
            Assert.Equal(3, reports.Count);
            Assert.Equal("1", reports[0].Attributes["ID"].Value);
            Assert.Equal("new.html", reports[0].SelectSingleNode("file_name").InnerText);
            Assert.Equal("2", reports[1].Attributes["ID"].Value);
            Assert.Equal("a.html", reports[1].SelectSingleNode("file_name").InnerText);
            Assert.Equal("25", reports[2].Attributes["ID"].Value);
            Assert.Equal("b.html", reports[2].SelectSingleNode("file_name").InnerText);
        }

        // Authenticode stays in force: WinVerifyTrust is not there under Mono, so nothing passes.
        [Fact]
        public void UnverifiableFileFailsTheSignatureCheck()
        {
            string file = PathOf("plugin.dll");
            File.WriteAllBytes(file, new byte[] { 0x4D, 0x5A });
            // A two-byte file carries no signature, and both checks are expected to reject it.
            Assert.False(ExtractHelper.VerifyDigitalSignature(file));
            Assert.False(VCCommonFunc.Instance.VerifyDigitalSignature(file));
        }

        // A schema with a targetNamespace and a document in that namespace validate.
        [Fact]
        public void NamespacedDocumentPassesItsSchema()
        {
            string xsd = PathOf("Settings.xsd");
            // elementFormDefault qualified puts Settings in urn:vc, matching the document's
            // default namespace.
            File.WriteAllText(xsd, "<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" targetNamespace=\"urn:vc\" elementFormDefault=\"qualified\"><xs:element name=\"Settings\" type=\"xs:string\" /></xs:schema>");
            string xml = PathOf("Settings.xml");
            File.WriteAllText(xml, "<Settings xmlns=\"urn:vc\">on</Settings>");
            Assert.True(new XsdValidation(xml, xsd).Result);
        }

        private class NoServices : IApplicationService
        {
            public T GetInstanceOf<T>() { return default(T); }
            public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return null; }
            public List<T> GetManyInstancesOf<T>() { return new List<T>(); }
        }
    }
}
