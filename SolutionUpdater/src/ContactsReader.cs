/*
 * Finds the update server address by building a region- and culture-specific path to Contacts.xml.
 * It reads the first UpdateServer element under VCSolutionSection and decrypts its content with
 * Aes.DecryptString. Failures are logged and produce an empty string rather than an exception.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using Solution.Types.Logger;
using WelbeLio.App;
using WelbeLio.Localization;
using MiteVel.Utilities.VCUtilities;

namespace Solution.Updater
{
    public class ContactsReader
    {
        /// <summary>
        /// Resolved once, when the type is initialized, so AppCore.ApplicationService must already
        /// be able to supply ILocalizationSupport before ContactsReader is first used.
        /// </summary>
        private static readonly ILocalizationSupport LocationSupport = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationSupport>();
        /// <summary>
        /// Must be assigned before GetUpdateServerUrl runs, since its error paths call it.
        /// </summary>
        public LoggerEx Logger { get; set; }

        private string ContactsFile
        {
            get
            {
                // Example layout:
                // <ContactXmlFilePath>\Contact\langregion\<region>\<culture>\Contacts.xml, with
                // region and culture read again on each access.
                return Path.Combine(
                     VCPathManager.ContactXmlFilePath,
                     "Contact",
                     "langregion",
                     LocationSupport.GetCurrentRegion(),
                     LocationSupport.GetCurrentCultureName(),
                     "Contacts.xml");
            }
        }

        public string GetUpdateServerUrl()
        {
            string strUrlServer = string.Empty;
            try
            {
                string sFile = ContactsFile;
                if (!File.Exists(sFile))
                {
                    Logger.Error("Cannot find Contacts.xml");
                }
                else
                {
                    try
                    {
                        XPathDocument contactDoc;
                        // DTDs are ignored and no resolver is set, so no external entities or
                        // documents are fetched while parsing.
                        using (XmlReader reader = XmlReader.Create(ContactsFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null }))
                        {
                            contactDoc = new XPathDocument(reader);
                        }
                        XPathNavigator nav = contactDoc.CreateNavigator();
                        XPathExpression path = nav.Compile("//VCSolutionSection//UpdateServer");
                        XPathNavigator serverNode = nav.SelectSingleNode(path);
                        if (serverNode != null)
                        {
                            // strUrlServer is passed by ref and assigned only on success, so a
                            // failed decryption leaves it empty.
                            if (Aes.DecryptString(serverNode.InnerXml, ref strUrlServer))
                            {
                                strUrlServer = string.IsNullOrWhiteSpace(strUrlServer) ? string.Empty : strUrlServer.Trim();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.ErrorException("Exception reading Contacts.xml", ex);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ErrorException("Exception reading Contacts.xml.", ex);
            }

            return strUrlServer;
        }
    }
}
