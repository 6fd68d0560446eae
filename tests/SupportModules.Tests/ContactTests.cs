/*
 * Tests the contact-and-support module over one contacts file that a shared host loads lazily.
 * LoadContacts writes the schema, a contacts file with encrypted links and date rules, an html
 * manual and a purchase date, then waits for the module's loaded event. The first test serves a
 * newer contacts package from a local HttpListener and drives the -UPDATECONTACT switch. The
 * second swaps in a recorder to catch the contact that the -VAIOMANUAL switch runs.
 */
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using ContactAndSupportAPI;
using ContactAndSupportBL;
using HttpUpdateBL;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.PubSub;
using Xunit;

namespace SupportModules.Tests
{
    public class ContactTests
    {
        // The contacts load once a process, so the tests share one host over one contacts file.
        private static readonly Lazy<Host> Loaded = new Lazy<Host>(LoadContacts);

        /// <summary>
        /// The html manual in the current language folder, which the manual items fall back to when
        /// no manual program exists.
        /// </summary>
        private static string ManualPath
        {
            get { return Path.Combine(new WelbeLio.Localization.LocalizationSupport().GetLangPath(), "Manual", "index.html"); }
        }

        /// <summary>
        /// Aes.EncryptString fills the ref argument, so the value starts empty and is returned once
        /// filled.
        /// </summary>
        private static string Encrypt(string value)
        {
            string encrypted = string.Empty;
            Aes.EncryptString(value, ref encrypted);
            return encrypted;
        }

        private static byte[] Package(string contacts)
        {
            using (var stream = new MemoryStream())
            {
                // The archive is built with leaveOpen true and disposed before ToArray, so its
                // closing entries are flushed into the still-open stream; reading the stream
                // earlier would give an incomplete zip.
                using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var writer = new StreamWriter(zip.CreateEntry("Contact/langregion/US/en-US/Contacts.xml").Open()))
                    writer.Write(contacts);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Order matters here: the schema, contacts, manual and purchase date must all exist before
        /// the host is created, because creating it starts the load.
        /// </summary>
        private static Host LoadContacts()
        {
            // Under the test host the program folder has no trailing separator.
            if (!File.Exists(VCPathManager.ContactsXSDFilePath))
                File.Copy(Path.Combine(VCPathManager.VCProgramFilesPath, "Contacts.xsd"), VCPathManager.ContactsXSDFilePath);
            string language = VCCommonFunc.Instance.LanguagePath;
            // The file goes under Contact plus the part of LanguagePath from langregion on; for a
            // path ending in langregion\US\en-US, that gives
            // Contact\langregion\US\en-US\Contacts.xml. The Nowhere item has an empty URL and the
            // Welcome item's rule fails, so neither is expected in the loaded list.
            MonoPaths.WriteFile(VCPathManager.ContactXmlFilePath + @"Contact\" + language.Substring(language.LastIndexOf("langregion", StringComparison.OrdinalIgnoreCase)) + @"\Contacts.xml",
                "<Contacts Timestamp=\"01/01/2020\" Text=\"Contact\"><Section Key=\"ContactSony\" Text=\"Contact us\">" +
                "<Item Key=\"Web\" Id=\"Other\" LogToMetrics=\"False\"><Link Value=\"Support site\" /><Url Value=\"" + Encrypt("http://127.0.0.1/support/*model*") + "\" /></Item>" +
                "<Item Key=\"Nowhere\" Id=\"Other\"><Link Value=\"Missing\" /><Url Value=\"\" /></Item>" +
                "<Item Key=\"Manual\" Id=\"Manual\"><Link Value=\"Manual\" /><Url Value=\"" + Encrypt(@"Sony\Missing\Manual.exe") + "\" /></Item>" +
                DatedItem("Repair", "MoreThan") + DatedItem("Extended", "MoreThanOrEqual") + DatedItem("Welcome", "LessThanOrEqual") +
                "</Section><Section Key=\"myvaio\" Text=\"My PELVOVAN\">" +
                "<Item Key=\"Manual\" Id=\"Manual\"><Link Value=\"PELVOVAN Manual\" /><Url Value=\"" + Encrypt(@"Sony\Missing\Manual.exe") + "\" /></Item>" +
                "</Section></Contacts>");

            // No manual program is installed, so the manual items open the language's html manual.
            Directory.CreateDirectory(Path.GetDirectoryName(ManualPath));
            File.WriteAllText(ManualPath, "<html></html>");

            // The dated items count from the purchase date: a year past 2020 has gone by.
            MonoPaths.WriteFile(Registration, "<Registration><DatePurchased>01/01/2020</DatePurchased></Registration>");

            // The subscription is made before the host exists, so a loaded event raised during
            // creation is not missed.
            var loaded = new ManualResetEvent(false);
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(x => { if (x.EventTarget == "contactsinfoloaded") loaded.Set(); });
            var host = new Host(typeof(ContactInformationBL), VCHostProcess.VCShell);
            host.GetInstanceOf<IContactAndSupport>();
            // Waits up to 10 seconds for the contactsinfoloaded event.
            Assert.True(loaded.WaitOne(10000));
            // Both the backslash and slash spellings of the purchase-date file are deleted once
            // the contacts are loaded.
            File.Delete(Registration);
            File.Delete(Registration.Replace('\\', '/'));
            return host;
        }

        /// <summary>
        /// The purchase-date file that the dated rules count from.
        /// </summary>
        private const string Registration = @"C:\ProgramData\Sony Corporation\OOBE\Registration.xml";

        /// <summary>
        /// Builds an item whose Date rule compares the time since DatePurchased with one year using
        /// the given operator. With the purchase more than a year past, MoreThan and
        /// MoreThanOrEqual pass and LessThanOrEqual fails.
        /// </summary>
        private static string DatedItem(string key, string rule)
        {
            return "<Item Key=\"" + key + "\" Id=\"Other\"><Link Value=\"" + key + "\" /><Url Value=\"" + Encrypt("http://127.0.0.1/" + key) + "\" />" +
                "<Rule Type=\"Date\" Operator=\"" + rule + "\"><From Id=\"DatePurchased\" /><To Unit=\"Year\" Value=\"1\" /></Rule></Item>";
        }

        // ExecuteContactAction names WPF types in its body, so Mono cannot compile it; the load and
        // the update run here.
        [Fact]
        public void Contacts_load_with_the_model_in_the_link_and_updatecontact_downloads_the_new_file()
        {
            var listener = new HttpListener();
            // Next's upper bound is exclusive, so the port falls between 20000 and 39999.
            int port = new Random().Next(20000, 40000);
            string server = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(server);
            listener.Start();
            int version;
            // TryParse leaves version at 0 when the value is missing or unreadable; the advertised
            // version is one higher, so the update server always offers a newer one.
            int.TryParse(VCCommonFunc.GetRegistryValue("SUPPORT_CONTACTVersion"), out version);
            byte[] package = Package("<Contacts Timestamp=\"02/02/2030\" Text=\"Updated\" />");
            byte[] info = Encoding.UTF8.GetBytes("<Update Version=\"" + (version + 1) + "\" File=\"contacts.zip\" />");
            // A background thread, so it cannot keep the process alive; listener.Stop in finally
            // makes GetContext throw HttpListenerException, which ends the loop quietly.
            var serving = new Thread(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        // Any path ending in .zip gets the package; every other request gets the
                        // version info naming contacts.zip.
                        byte[] body = context.Request.Url.AbsolutePath.EndsWith(".zip") ? package : info;
                        context.Response.ContentLength64 = body.Length;
                        context.Response.OutputStream.Write(body, 0, body.Length);
                        context.Response.Close();
                    }
                }
                catch (HttpListenerException)
                {
                }
            }) { IsBackground = true };
            serving.Start();

            try
            {
                // Loaded first: this file's folder differs from the language file's only in case, and
                // Mono writes a path to an existing one that differs only in case.
                Host host = Loaded.Value;
                // Writes the region's contacts file with the encrypted address of the local server
                // as its update server.
                MonoPaths.WriteFile(VCPathManager.ContactXmlFilePath + @"Contact\langregion\" + VCCommonFunc.Instance.RegionFolder + @"\Contacts.xml",
                    "<Contacts><VCSolutionSection><UpdateServer>" + Encrypt(server) + "</UpdateServer></VCSolutionSection></Contacts>");

                // Composes a real HttpUpdate into the shared container, so the update can download
                // from the listener.
                host.Container.ComposeExportedValue<IHttpUpdate>(new HttpUpdate());
                var contacts = host.GetInstanceOf<IContactAndSupport>();

                CrossModuleCallbackData[] replies = null;
                // The reply is read right after Ask, so the callback must already have run; a
                // single true reply means the contacts are loaded.
                CrossModuleCommunication<QueryLoadContactsInfoXME>.Ask(new QueryLoadContactsInfoXME { EventTarget = "contactsinfoloaded" }, r => replies = r);
                Assert.Equal(true, replies.Single().PluginReply);

                // Expects only the items that pass: Support site, Manual, Repair and Extended. The
                // *model* placeholder in the first link must be replaced with the model name, and
                // the missing Manual.exe makes the manual link fall back to ManualPath.
                Contact[] contactSony = contacts.GetContactInformation().ContactSony;
                Assert.Equal(new[] { "Support site", "Manual", "Repair", "Extended" }, contactSony.Select(c => c.Name).ToArray());
                Assert.Equal("http://127.0.0.1/support/AB12C", contactSony[0].LinkUrl);
                Assert.Equal(ManualPath, contactSony[1].LinkUrl);

                // The update waits until the contact page has read the contacts.
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-UPDATECONTACT" } });
                string updated = "Contact/langregion/US/en-US/Contacts.xml";
                // Polls for up to 100 times 100 ms, about 10 seconds, until the zip entry's path
                // in the working folder holds the updated contacts.
                for (int i = 0; i < 100 && !(File.Exists(updated) && File.ReadAllText(updated).Contains("Updated")); i++)
                {
                    Thread.Sleep(100);
                    // Reading the contacts each round is what lets the pending update proceed.
                    contacts.GetContactInformation();
                }
                Assert.Contains("02/02/2030", File.ReadAllText(updated));
            }
            finally
            {
                listener.Stop();
            }
        }

        // ExecuteContactAction cannot run here (see above), so a recorder stands for the contact
        // part and the test checks the contact the switch hands it.
        [Fact]
        public void Vaiomanual_switch_executes_the_MyPELVOVAN_manual_contact()
        {
            // Forces the shared load first, so the switch runs against loaded contacts.
            Host host = Loaded.Value;
            var recorder = new ContactRecorder();
            // An empty container holding only the recorder makes the switch's IContactAndSupport
            // lookup land on the recorder.
            var service = new ContainerService(new CompositionContainer());
            service.Container.ComposeExportedValue<IContactAndSupport>(recorder);
            AppCore.ApplicationService = service;
            try
            {
                CrossModuleCommunication<CommandLineParametersXME>.Publish(new CommandLineParametersXME { CommandLineParameters = new[] { "-VAIOMANUAL" } });

                Assert.True(recorder.Executed.WaitOne(10000));
                Assert.Equal("PELVOVAN Manual", recorder.Contact.Name);
                Assert.Equal(ManualPath, recorder.Contact.LinkUrl);
            }
            finally
            {
                // Restores the loaded host so the other test still finds its container.
                AppCore.ApplicationService = host;
            }
        }

        private class ContactRecorder : IContactAndSupport
        {
            public readonly ManualResetEvent Executed = new ManualResetEvent(false);
            public Contact Contact;

            /// <summary>
            /// Returns null; the switch path under test only calls ExecuteContactAction.
            /// </summary>
            public ContactInformation GetContactInformation() { return null; }
            public bool ExecuteContactAction(Contact contact) { Contact = contact; Executed.Set(); return true; }
        }
    }
}
