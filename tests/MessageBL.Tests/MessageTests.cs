/*
 * Tests of the message business layer: the automatic hot-topic check against a local HTTP server,
 * the notification settings file, the message lists and the refresh switch in the shell. Each test
 * switches the working folder to a fresh temporary one and restores and deletes it in finally.
 * Files are written encrypted with the same helper the code reads them with, and under Mono the
 * backslash names are linked to the mapped paths. The assembly attribute runs the tests one at a
 * time, since they change the working folder and static state.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MessageBL.Tests
{
    public class MessageTests
    {
        /// <summary>
        /// One item with a JP and a US region; the merged entry is expected to carry the US English
        /// title and link. The title is escaped twice, yet the stored Message is expected with a
        /// plain ampersand. Priority Critical is expected as level High, and datepost yyyyMMdd as
        /// Recieved yyyy/MM/dd.
        /// </summary>
        private const string HOT_TOPICS =
            "<HotTopicsData><hottopics>" +
            "<item id=\"T1\" datepost=\"20150307\" priority=\"Critical\"><iconurl>icon.png</iconurl>" +
            "<region id=\"JP\"><language id=\"JA\"><title>Other region</title></language></region>" +
            "<region id=\"US\"><language id=\"EN\"><title>Battery &amp;amp; care</title><description>d</description><url>http://example.invalid/t1</url></language></region></item>" +
            "</hottopics></HotTopicsData>";

        private static void WriteEncrypted(string path, string content)
        {
            string encrypted = string.Empty;
            // EncryptString fills its ref argument, and the result is written as UTF-8 text.
            Aes.EncryptString(content, ref encrypted);
            File.WriteAllText(path, encrypted, Encoding.UTF8);
        }

        // The code joins paths with backslashes. Under Mono, opening a file maps them to '/', but
        // File.Exists and WebClient take the name as written, so that name links to the mapped path.
        private static void LinkBackslashName(string path)
        {
            // The Mono.Runtime type exists only on Mono, so nothing is linked elsewhere; ln -s
            // makes a link whose name holds the literal backslashes and points to the full path
            // with slashes, which may be a file not written yet.
            if (Type.GetType("Mono.Runtime") != null)
                System.Diagnostics.Process.Start("ln", "-s '" + Path.GetFullPath(path.Replace('\\', '/')) + "' '" + path + "'").WaitForExit();
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so HttpListener
            // can bind the same port.
            System.Net.Sockets.TcpListener listener = new System.Net.Sockets.TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        // The new-message check runs in the service host here: in the tray the list views are
        // updated through Dispatcher.Invoke(Action), which Mono's WindowsBase lacks, and the same
        // holds for the step after the merge that adds the summary entries and notifies.
        [Fact]
        public void AutoCheckMergesHotTopicsFromTheServerIntoMessageXml()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MessageBLTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            int port = FreePort();
            HttpListener server = new HttpListener();
            server.Prefixes.Add("http://127.0.0.1:" + port + "/");
            server.Start();
            string requested = null;
            // Answers every request with HOT_TOPICS and keeps the last path asked for; it is a
            // background thread so it cannot keep the process running.
            Thread serving = new Thread(() =>
            {
                while (server.IsListening)
                {
                    HttpListenerContext context = server.GetContext();
                    requested = context.Request.Url.AbsolutePath;
                    byte[] body = Encoding.UTF8.GetBytes(HOT_TOPICS);
                    context.Response.ContentLength64 = body.Length;
                    // HEAD requests get the length but no body.
                    if (context.Request.HttpMethod != "HEAD")
                        context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }) { IsBackground = true };
            serving.Start();
            try
            {
                MessageHost service = new MessageHost(VCHostProcess.VCService);
                string messageXml = VCPathManager.VCMessageXmlFilePath;
                // Turns on the HotTopics feature, written encrypted like the other data files.
                WriteEncrypted(VCPathManager.VCProgramDataPath + "features.xml", "<Features><Feature Name=\"HotTopics\" Enabled=\"true\" /></Features>");
                string server_url = string.Empty;
                // The server address goes into Contacts.xml encrypted, as the UpdateServer value.
                Aes.EncryptString("http://127.0.0.1:" + port + "/hottopics/", ref server_url);
                // The code joins the path with backslashes; under Mono that is one file name.
                string contacts = VCPathManager.ContactXmlFilePath + @"Contact\langregion\" + VCCommonFunc.Instance.RegionFolder + @"\Contacts.xml";
                // The folder is made from the slash form, and the link below gives the backslash
                // name for existence checks.
                Directory.CreateDirectory(Path.GetDirectoryName(contacts.Replace('\\', '/')));
                File.WriteAllText(contacts, "<Contacts><VCSolutionSection><UpdateServer>" + server_url + "</UpdateServer></VCSolutionSection></Contacts>");
                LinkBackslashName(contacts);
                // The hot topic folder is made now; the hot topics file and temp.xml are linked
                // before they exist, so a download under the backslash names writes into this
                // folder.
                Directory.CreateDirectory(VCPathManager.HotTopicFolderPath.Replace('\\', '/'));
                LinkBackslashName(VCPathManager.hottopicsFilePath);
                LinkBackslashName(VCPathManager.HotTopicFolderPath + @"\temp.xml");
                // Both sections start empty, so the poll below can tell when the merge has added a
                // tip.
                WriteEncrypted(messageXml, "<Messages><TipsAndTricks /><ImportantInformation /></Messages>");
                // Cleared first, so the LastCheckMessage asserted below must come from this check.
                MiteVel.Utilities.VCUtilities.VCCommonFunc.DeleteRegistryValue("LastCheckMessage");

                // Every module is initialized before the switch is published, so they are ready
                // when it arrives.
                foreach (IModuleInit module in service.GetManyInstancesOf<IModuleInit>())
                    module.Initialize();
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-autocheckmessage" } });

                XMLWrapper stored = null;
                // The merge may finish after Publish returns, so Message.xml is decrypted every
                // 0.5 s for up to 30 s until TipsAndTricks has a child.
                for (int i = 0; i < 60 && stored == null; i++)
                {
                    Thread.Sleep(500);
                    XMLWrapper candidate = new XMLWrapper();
                    string content = string.Empty;
                    Aes.DecryptString(File.ReadAllText(messageXml), ref content);
                    if (candidate.LoadXml(content) && candidate.FindChild("TipsAndTricks").NumChildren > 0)
                        stored = candidate;
                }

                // The request path is the configured /hottopics/ path followed by VPCTEST1.
                Assert.Equal("/hottopics/VPCTEST1", requested);
                Assert.True(service.Privileged.Registry.ContainsKey("LastCheckMessage"));
                Assert.NotNull(stored);
                XMLWrapper topic = stored.FindChild("TipsAndTricks").FirstChild();
                Assert.Equal("Battery & care", topic.GetAttrValue("Message"));
                Assert.Equal("High", topic.GetAttrValue("MessageLevel"));
                Assert.Equal("2015/03/07", topic.GetAttrValue("Recieved"));
                Assert.Equal("False", topic.GetAttrValue("Read"));
                Assert.Equal("http://example.invalid/t1", topic.GetAttrValue("Link"));
            }
            finally
            {
                // Closing the listener stops the serving thread's loop.
                server.Close();
                Environment.CurrentDirectory = previous;
                // Delete errors are ignored so cleanup can't hide the test's result.
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void NotificationSettingsAreSavedToTheConfigFileAndCancelGivesTheSavedOnes()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MessageBLTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                // The settings file sits under Config in the program data path, named with
                // backslashes like the code's own paths.
                string config = VCPathManager.VCProgramDataPath + @"Config\NotificationSetting.config";
                Directory.CreateDirectory(Path.GetDirectoryName(config.Replace('\\', '/')));
                // Lower-case true and false in the file; bool.ToString prints True and False,
                // hence the expected strings.
                File.WriteAllText(config, "<Settings><NotificationSetting><NotifyNewInfoAtRegularIntervals value=\"true\" /><NotifyOnlyHighPriorityInformation value=\"false\" /><NotifyConnectionPay value=\"false\" /></NotificationSetting></Settings>");
                LinkBackslashName(config);
                // Hosted as the shell and cast to the concrete manager, whose GetConfigSetting,
                // SaveConfigSetting and Cancel the test calls.
                var settings = (global::MessageBL.MessageConfigSettingManager)new MessageHost(VCHostProcess.VCShell).GetInstanceOf<IMessageConfigSettingManager>();

                MessageConfigSettings loaded = settings.GetConfigSetting();
                // Both flags in one string, so one assert reports both.
                Assert.Equal("True False", loaded.NotifyNewInfoAtRegularIntervals + " " + loaded.NotifyOnlyHighPriorityInformation);

                // NotifyConnectionPay is left unset; the save writes the file, so reading it again
                // returns the new values.
                settings.SaveConfigSetting(new MessageConfigSettings { NotifyNewInfoAtRegularIntervals = false, NotifyOnlyHighPriorityInformation = true });
                MessageConfigSettings reread = settings.GetConfigSetting();
                Assert.Equal("False True", reread.NotifyNewInfoAtRegularIntervals + " " + reread.NotifyOnlyHighPriorityInformation);

                MessageConfigSettings cancelled = settings.Cancel();
                // Outside audit mode, cancel drops unsaved changes by reading the file again.
                Assert.Equal("False True", cancelled.NotifyNewInfoAtRegularIntervals + " " + cancelled.NotifyOnlyHighPriorityInformation);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        // The tips page lists the hot topics of Message.xml, newest first within a level; the message
        // page lists the important ones only on a pre-installed system (PreInstall in Features.xml).
        // GetMessages, UpdateMessageState and DeletePLMessage change the lists through
        // Dispatcher.Invoke(Action), which Mono's WindowsBase lacks, so the lists are read here with
        // ParseMessage, the step GetMessages builds them with.
        [Fact]
        public void MessagePagesListTheHotTopicsNewestFirstAndImportantOnesOnlyWhenPreInstalled()
        {
            string folder = Path.Combine(Path.GetTempPath(), "MessageBLTests" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string previous = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                // Cast to the concrete MessageBL, whose ParseMessage the test calls.
                var messages = (global::MessageBL.MessageBL)new MessageHost(VCHostProcess.VCShell).GetInstanceOf<IMessageBusiness>();
                string messageXml = VCPathManager.VCMessageXmlFilePath;
                // Two Medium tips, the older written first, and one High important message; no
                // Features.xml is written, so the system is not pre-installed here.
                WriteEncrypted(messageXml, "<Messages><TipsAndTricks>" +
                    "<message Id=\"" + Guid.NewGuid() + "\" Recieved=\"2015/03/07\" Message=\"Older tip\" MessageLevel=\"Medium\" Read=\"True\" Archived=\"False\" Link=\"http://example.invalid/1\" />" +
                    "<message Id=\"" + Guid.NewGuid() + "\" Recieved=\"2015/03/09\" Message=\"Battery care\" MessageLevel=\"Medium\" Read=\"False\" Archived=\"False\" Link=\"http://example.invalid/2\" />" +
                    "</TipsAndTricks><ImportantInformation>" +
                    "<message Id=\"" + Guid.NewGuid() + "\" Recieved=\"2015/03/08\" Message=\"Update\" MessageLevel=\"High\" Read=\"False\" VUMsgId=\"vu1\" />" +
                    "</ImportantInformation></Messages>");

                var tips = new System.Collections.ObjectModel.ObservableCollection<MessageDetail>();
                messages.ParseMessage(MessageType.TipsAndTricks, ref tips);
                var important = new System.Collections.ObjectModel.ObservableCollection<MessageDetail>();
                messages.ParseMessage(MessageType.ImportantInformation, ref important);
                // The later tip comes first although written second; Read is kept and Link becomes
                // LinkUrl.
                Assert.Equal(new[] { "Battery care False http://example.invalid/2", "Older tip True http://example.invalid/1" }, tips.Select(t => t.Message + " " + t.Read + " " + t.LinkUrl));
                // Empty because PreInstall is not set.
                Assert.Empty(important);
            }
            finally
            {
                Environment.CurrentDirectory = previous;
                try { Directory.Delete(folder, true); } catch (IOException) { }
            }
        }

        // A new message check in the tray starts "norlalia.exe -refreshmessagepage", which reaches the
        // running shell; there the message part asks the message page to read its list again. The
        // shell runs in a domain of its own, so its module does not take the other tests' switches.
        [Fact]
        public void RefreshMessagePageSwitchInTheShellAsksTheMessagePageToReload()
        {
            // Same setup information as the current domain, so the shell domain can find the same
            // assemblies.
            AppDomain shell = AppDomain.CreateDomain("shell", null, AppDomain.CurrentDomain.SetupInformation);
            try
            {
                // The callback is static, so no test instance has to cross into the other domain.
                shell.DoCallBack(RefreshMessagePageInTheShell);
                // Exactly one refresh is expected; the count comes back through the domain's data.
                Assert.Equal(1, shell.GetData("refreshes"));
            }
            finally
            {
                // Unloading drops the shell domain's subscriptions and modules with it.
                AppDomain.Unload(shell);
            }
        }

        private static void RefreshMessagePageInTheShell()
        {
            int refreshes = 0;
            // Subscribed before the modules start, counting only messages aimed at
            // RefreshMessagePage.
            CrossModuleCommunication<RefreshMessageXME>.Subscribe(xme => { if (xme.EventTarget == "RefreshMessagePage") refreshes++; });
            // The modules start as the main host before the switch is published.
            foreach (IModuleInit module in new MessageHost(VCHostProcess.MainHost).GetManyInstancesOf<IModuleInit>())
                module.Initialize();
            CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-refreshmessagepage" } });
            // Locals can't cross domains, so the count is left in the domain's data for the
            // caller.
            AppDomain.CurrentDomain.SetData("refreshes", refreshes);
        }
    }
}
