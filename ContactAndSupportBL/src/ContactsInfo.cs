/*
 * Loads the localized contact links from a Contacts.xml file and hands them out grouped into four
 * sections. The singleton constructor starts a background thread that chooses a file that passes
 * XSD validation and parses each section into its own collection. For each item it checks optional
 * rules and resolves its address as a web link, an installed file or a registered application
 * path, with extra fallbacks for the manual. When parsing ends, a completion flag is set and a
 * cross-module event is published. Other modules can also ask for that flag through a query.
 * GetContactItems then copies the four collections into API Contact arrays.
 */
namespace ContactAndSupportBL
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Microsoft.Win32;
    using MiteVel.Utilities;
    using MiteVel.Utilities.KeyUtilities;
    using MiteVel.Utilities.VCUtilities;
    using WelbeLio.App;
    using WelbeLio.HighPrivilegeCommonFunc;
    using WelbeLio.LanguageMappingMgr;
    using WelbeLio.PubSub;

    /// <summary>
    /// Class ContactsInfo
    /// </summary>
    internal class ContactsInfo
    {
        /// <summary>
        /// The instance that Singleton pattern needs
        /// </summary>
        private static ContactsInfo _Instance = null;
        /// <summary>
        /// Lock object for the double-checked creation in Instance, so only one ContactsInfo is
        /// built even if several threads ask at the same time.
        /// </summary>
        private static object _syncRoot = new Object();
        /// <summary>
        /// Path relative to the program directories, tried first by the manual fallback in
        /// UrlCheck. It is paired with an empty key, so no registered application path is named for
        /// it.
        /// </summary>
        private const string MANUALPATH = @"Sony\Manual\PELVOVAN Manual\Viewer\Manual.exe";
        /// <summary>
        /// Second manual fallback, tried under the program directories before looking it up by
        /// MANUALKEY.
        /// </summary>
        private const string MANUALLAUNCHERPATH = @"Sony\PELVOVAN Manual\ManualLauncher.exe";
        /// <summary>
        /// Name passed to ExternalAPPpathManager.GetPathOfAPP when the launcher path is not found
        /// under any program directory.
        /// </summary>
        private const string MANUALKEY = @"PELVOVANManualLauncher";

        /// <summary>
        /// Backing field for Contacts load status
        /// </summary>
        private bool _contactsLoadCompleted = false;

        /// <summary>
        /// Backing field for Contact SONY information
        /// </summary>
        private ObservableCollection<ContactAndSupportAPI.ContactItemInformation> _contactSonyCollection = new ObservableCollection<ContactAndSupportAPI.ContactItemInformation>();

        /// <summary>
        /// Backing field for MY PELVOVAN information
        /// </summary>
        private ObservableCollection<ContactAndSupportAPI.ContactItemInformation> _myPELVOVANCollection = new ObservableCollection<ContactAndSupportAPI.ContactItemInformation>();

        /// <summary>
        /// Backing field for ON THE WEB information
        /// </summary>
        private ObservableCollection<ContactAndSupportAPI.ContactItemInformation> _onTheWebCollection = new ObservableCollection<ContactAndSupportAPI.ContactItemInformation>();

        /// <summary>
        /// Backing field for SONY PARTNERS information
        /// </summary>
        private ObservableCollection<ContactAndSupportAPI.ContactItemInformation> _sonyPartnersCollection = new ObservableCollection<ContactAndSupportAPI.ContactItemInformation>();

        /// <summary>
        /// Backing field for TimeStamp information
        /// </summary>
        private DateTime _timeStamp = new DateTime(); // Initialize DateTime object with year=1, month=1, day=1 => equal DateTime.MinValue

        /// <summary>
        /// Backing field for Contacts Title
        /// </summary>
        private string _contactTitle = "Contact Sony";

        /// <summary>
        /// The file full path of Contacts.xml
        /// </summary>
        private string _contactsFileFullPath = string.Empty;

        /// <summary>
        /// Backing field for SONY PARTNERS section name
        /// </summary>
        private string _sonyPartners = string.Empty;

        /// <summary>
        /// Backing field for CONTACT SONY information
        /// </summary>
        private string _contactSony = string.Empty;

        /// <summary>
        /// Backing field for ON THE WEB information
        /// </summary>
        private string _onTheWebName = string.Empty;

        /// <summary>
        /// Backing field for MY PELVOVAN information
        /// </summary>
        private string _myPELVOVAN = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ContactsInfo" /> class.
        /// </summary>
        private ContactsInfo()
        {
            // The query handler is registered before loading starts. A query that arrives while
            // the thread is still parsing therefore gets false rather than going unanswered.
            CrossModuleCommunication<QueryLoadContactsInfoXME>.SubscribeForQuery("ContactAndSupportBL", this.ReplayForContactsLoadCompleted);
            // Returns as soon as the thread is started, so the constructor, and the lock held in
            // Instance, do not wait for file I/O.
            this.GetContactInformationAsyn();
        }

        /// <summary>
        /// Gets Singleton instance
        /// </summary>
        public static ContactsInfo Instance
        {
            get
            {
                // First check without the lock keeps the common case, where the instance already
                // exists, from taking the lock.
                if (_Instance == null)
                {
                    lock (_syncRoot)
                    {
                        // Second check inside the lock stops a thread that waited on the lock from
                        // building a second instance after another thread built the first.
                        if (_Instance == null)
                        {
                            _Instance = new ContactsInfo();
                        }
                    }
                }

                return ContactsInfo._Instance;
            }
        }

        /// <summary>
        /// Get all items from Contacts.xml
        /// </summary>
        /// <returns>All of content items from Contacts.xml file</returns>
        public ContactAndSupportAPI.ContactInformation GetContactItems()
        {
            // The four categories are added in a fixed order, but TransformContactInformation
            // picks them out by key, so that order has no effect on the result.
            Dictionary<ContactAndSupportAPI.ContactItemCategory, ContactAndSupportAPI.Contact[]> contactItemsDic = new Dictionary<ContactAndSupportAPI.ContactItemCategory, ContactAndSupportAPI.Contact[]>();
            // The filter is given the field itself and removes the item in place. A second call
            // then finds only one manual item and leaves the collection alone. Until the
            // background load has published its event, these collections may still be empty or
            // being filled.
            filterPelvovanManual(ref this._contactSonyCollection);
            ContactAndSupportAPI.Contact[] contactSony = new ContactAndSupportAPI.Contact[this._contactSonyCollection.Count];
            for (int i = 0; i < this._contactSonyCollection.Count; i++)
            {
                contactSony[i] = new ContactAndSupportAPI.Contact();
                contactSony[i].Description = this._contactSonyCollection[i].ContactDescription;
                contactSony[i].ImagePath = this._contactSonyCollection[i].ContactImage;
                contactSony[i].Name = this._contactSonyCollection[i].ContactName;
                contactSony[i].LinkUrl = this._contactSonyCollection[i].ContactURL;
                // Only the exact, case-sensitive text True gives true. For example, "true", "1" or
                // a null value all give false.
                contactSony[i].LogToMetrics = string.Compare(this._contactSonyCollection[i].LogToMetrics, "True") == 0;
                contactSony[i].ContactId = this._contactSonyCollection[i].ID;
                contactSony[i].QRImagePath = this._contactSonyCollection[i].QRImage;
                contactSony[i].HtmlValidate = this._contactSonyCollection[i].HtmlValidate;
            }

            contactItemsDic.Add(ContactAndSupportAPI.ContactItemCategory.ContactSony, contactSony);

            // The other three sections repeat the same filter-then-copy steps, each with its own
            // collection.
            filterPelvovanManual(ref this._onTheWebCollection);
            ContactAndSupportAPI.Contact[] onTheWeb = new ContactAndSupportAPI.Contact[this._onTheWebCollection.Count];
            for (int i = 0; i < this._onTheWebCollection.Count; i++)
            {
                onTheWeb[i] = new ContactAndSupportAPI.Contact();
                onTheWeb[i].Description = this._onTheWebCollection[i].ContactDescription;
                onTheWeb[i].ImagePath = this._onTheWebCollection[i].ContactImage;
                onTheWeb[i].Name = this._onTheWebCollection[i].ContactName;
                onTheWeb[i].LinkUrl = this._onTheWebCollection[i].ContactURL;
                onTheWeb[i].LogToMetrics = string.Compare(this._onTheWebCollection[i].LogToMetrics, "True") == 0;
                onTheWeb[i].ContactId = this._onTheWebCollection[i].ID;
                onTheWeb[i].QRImagePath = this._onTheWebCollection[i].QRImage;
                onTheWeb[i].HtmlValidate = this._onTheWebCollection[i].HtmlValidate;
            }

            contactItemsDic.Add(ContactAndSupportAPI.ContactItemCategory.OnTheWeb, onTheWeb);

            filterPelvovanManual(ref this._myPELVOVANCollection);
            ContactAndSupportAPI.Contact[] myPELVOVAN = new ContactAndSupportAPI.Contact[this._myPELVOVANCollection.Count];
            for (int i = 0; i < this._myPELVOVANCollection.Count; i++)
            {
                myPELVOVAN[i] = new ContactAndSupportAPI.Contact();
                myPELVOVAN[i].Description = this._myPELVOVANCollection[i].ContactDescription;
                myPELVOVAN[i].ImagePath = this._myPELVOVANCollection[i].ContactImage;
                myPELVOVAN[i].Name = this._myPELVOVANCollection[i].ContactName;
                myPELVOVAN[i].LinkUrl = this._myPELVOVANCollection[i].ContactURL;
                myPELVOVAN[i].LogToMetrics = string.Compare(this._myPELVOVANCollection[i].LogToMetrics, "True") == 0;
                myPELVOVAN[i].ContactId = this._myPELVOVANCollection[i].ID;
                myPELVOVAN[i].QRImagePath = this._myPELVOVANCollection[i].QRImage;
                myPELVOVAN[i].HtmlValidate = this._myPELVOVANCollection[i].HtmlValidate;
            }

            contactItemsDic.Add(ContactAndSupportAPI.ContactItemCategory.MyPELVOVAN, myPELVOVAN);

            filterPelvovanManual(ref this._sonyPartnersCollection);
            ContactAndSupportAPI.Contact[] sonyPartners = new ContactAndSupportAPI.Contact[this._sonyPartnersCollection.Count];
            for (int i = 0; i < this._sonyPartnersCollection.Count; i++)
            {
                sonyPartners[i] = new ContactAndSupportAPI.Contact();
                sonyPartners[i].Description = this._sonyPartnersCollection[i].ContactDescription;
                sonyPartners[i].ImagePath = this._sonyPartnersCollection[i].ContactImage;
                sonyPartners[i].Name = this._sonyPartnersCollection[i].ContactName;
                sonyPartners[i].LinkUrl = this._sonyPartnersCollection[i].ContactURL;
                sonyPartners[i].LogToMetrics = string.Compare(this._sonyPartnersCollection[i].LogToMetrics, "True") == 0;
                sonyPartners[i].ContactId = this._sonyPartnersCollection[i].ID;
                sonyPartners[i].QRImagePath = this._sonyPartnersCollection[i].QRImage;
                sonyPartners[i].HtmlValidate = this._sonyPartnersCollection[i].HtmlValidate;
            }

            contactItemsDic.Add(ContactAndSupportAPI.ContactItemCategory.SonyPartners, sonyPartners);
            // The object created here is replaced by the result of TransformContactInformation on
            // the next line.
            ContactAndSupportAPI.ContactInformation contactInformation = new ContactAndSupportAPI.ContactInformation();

            contactInformation = this.TransformContactInformation(contactItemsDic);
            return contactInformation;
        }

        /// <summary>
        /// Removes the last manual item when the collection holds exactly two of them
        /// </summary>
        /// <param name="collection">The contact collection to filter</param>
        private void filterPelvovanManual(ref ObservableCollection<ContactAndSupportAPI.ContactItemInformation> collection)
        {
            // count holds the number of manual items found, and index the position of the last
            // one.
            int count = 0;
            int index = -1;
            try
            {
                for (int i = 0; i < collection.Count; i++)
                {
                    // The comparison uses the enum's name in upper case, so it matches only items
                    // that CreateContactCollection tagged with ContactId.Manual.
                    if (collection[i].ID.ToString().ToUpperInvariant().Equals("MANUAL"))
                    {
                        count++;
                        index = i;
                    }
                }

                // Removes an item only when there are exactly two manual items. For example, with
                // manual items at positions 1 and 4, the one at 4 is removed. With one or three
                // manual items, nothing changes.
                if (2 == count)
                {
                    // Remove with the element removes its first equal occurrence in the
                    // collection.
                    collection.Remove(collection[index]);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Check if need to update
        /// </summary>
        /// <returns>Trye:need updtae; False:don't need to update</returns>
        private bool NeedUpdateCheck()
        {
            bool bNeedUpdate = false;

            return bNeedUpdate;
        }

        /// <summary>
        /// Transform ContactInformation type
        /// </summary>
        /// <param name="contactItemsDic">Contact items grouped by category</param>
        /// <returns>ContactInformation type</returns>
        private ContactAndSupportAPI.ContactInformation TransformContactInformation(Dictionary<ContactAndSupportAPI.ContactItemCategory, ContactAndSupportAPI.Contact[]> contactItemsDic)
        {
            // Each section property gets the same array object that is stored in the dictionary.
            // The extra array allocated in each branch is discarded.
            ContactAndSupportAPI.ContactInformation contactInformation = new ContactAndSupportAPI.ContactInformation();
            foreach (KeyValuePair<ContactAndSupportAPI.ContactItemCategory, ContactAndSupportAPI.Contact[]> pair in contactItemsDic)
            {
                if (pair.Key == ContactAndSupportAPI.ContactItemCategory.ContactSony)
                {
                    ContactAndSupportAPI.Contact[] contactSony = new ContactAndSupportAPI.Contact[pair.Value.Count()];
                    contactSony = pair.Value;
                    contactInformation.ContactSony = contactSony;
                }

                if (pair.Key == ContactAndSupportAPI.ContactItemCategory.MyPELVOVAN)
                {
                    ContactAndSupportAPI.Contact[] myPELVOVAN = new ContactAndSupportAPI.Contact[pair.Value.Count()];
                    myPELVOVAN = pair.Value;
                    contactInformation.MyPELVOVAN = myPELVOVAN;
                }

                if (pair.Key == ContactAndSupportAPI.ContactItemCategory.OnTheWeb)
                {
                    ContactAndSupportAPI.Contact[] onTheWeb = new ContactAndSupportAPI.Contact[pair.Value.Count()];
                    onTheWeb = pair.Value;
                    contactInformation.OnTheWeb = onTheWeb;
                }

                if (pair.Key == ContactAndSupportAPI.ContactItemCategory.SonyPartners)
                {
                    ContactAndSupportAPI.Contact[] sonyPartners = new ContactAndSupportAPI.Contact[pair.Value.Count()];
                    sonyPartners = pair.Value;
                    contactInformation.SonyPartners = sonyPartners;
                }
            }

            return contactInformation;
        }

        /// <summary>
        /// Get directory of current model root directory
        /// </summary>
        /// <returns>string which is the directory of current model root directory</returns>
        private string DomainRootDirectory()
        {
            // The base directory is passed through UriBuilder and then unescaped, so escaped
            // characters such as %20 come back as plain characters before the directory name is
            // taken.
            string path = AppDomain.CurrentDomain.BaseDirectory;
            UriBuilder uriBuilder = new UriBuilder(path);
            string decodePath = Uri.UnescapeDataString(uriBuilder.Path);
            return Path.GetDirectoryName(decodePath);
        }

        /// <summary>
        /// Get Region and language XML file path
        /// </summary>
        /// <param name="path">Default language xml path</param>
        /// <returns>Region and language XML file path</returns>
        private string GetRegionAndLanguage(string path)
        {
            string filepath = string.Empty;
            string langAndRegion = string.Empty;
            // Finds the last occurrence of the marker, ignoring case. For example, a path ending
            // in Lang\LangRegion07 gives LangRegion07. If the marker is missing, the folder part
            // stays empty.
            int index = path.LastIndexOf("langregion", StringComparison.CurrentCultureIgnoreCase);
            if (index != -1)
            {
                langAndRegion = path.Substring(index);
            }

            // The base path is joined directly to "Contact\", so it must end with a separator. The
            // result has the form <base>Contact\<folder>\Contacts.xml.
            StringBuilder tempFilePath = new StringBuilder(VCPathManager.ContactXmlFilePath);
            tempFilePath.Append("Contact\\");
            tempFilePath.Append(langAndRegion);
            tempFilePath.Append(@"\Contacts.xml");
            filepath = tempFilePath.ToString();
            return filepath;
        }

        /// <summary>
        /// Get Contact.xml file path
        /// </summary>
        /// <returns>Contact.xml file path</returns>
        private string GetContactXMLFilePath()
        {
            string selectedPath = string.Empty;
            string filepath = string.Empty;

            // Initialize language selected path
            selectedPath = VCCommonFunc.Instance.LanguagePath;
            // Tries three language paths in order: the selected language, then the current
            // region's default language, then the global default. It stops at the first
            // Contacts.xml that passes validation against the contacts XSD.
            filepath = this.GetRegionAndLanguage(selectedPath);
            XsdValidation xmlValidation = new XsdValidation(filepath, VCPathManager.ContactsXSDFilePath);

            if (!xmlValidation.Result)
            {
                selectedPath = VCCommonFunc.Instance.CurRegionDefLangPath;
                filepath = this.GetRegionAndLanguage(selectedPath);
                xmlValidation = new XsdValidation(filepath, VCPathManager.ContactsXSDFilePath);
                if (!xmlValidation.Result)
                {
                    selectedPath = VCCommonFunc.Instance.DefaultLangPath;
                    filepath = this.GetRegionAndLanguage(selectedPath);
                    xmlValidation = new XsdValidation(filepath, VCPathManager.ContactsXSDFilePath);
                }
            }

            // If none of the three files validates, an empty path is returned. GetContactInfo then
            // loads nothing, and all four collections stay empty.
            if (!xmlValidation.Result)
            {
                filepath = string.Empty;
            }

            return filepath;
        }

        /// <summary>
        /// Get contact information from the Contact.XML file according to current language
        /// </summary>
        private void GetContactInfo()
        {
            // An empty path means no valid file was found. Nothing is loaded in that case, and
            // every field keeps its earlier value.
            if (!string.IsNullOrEmpty(this._contactsFileFullPath))
            {
                if (File.Exists(this._contactsFileFullPath))
                {
                    ContactAndSupportAPI.ContactItemCategory currentContactSection = ContactAndSupportAPI.ContactItemCategory.None;
                    XMLWrapper xmlWrapper = new XMLWrapper();
                    string timeStamp = string.Empty;

                    // Load XML file in xmlWrapper
                    xmlWrapper.LoadXmlFile(this._contactsFileFullPath);

                    // Get Root node
                    xmlWrapper.GetRoot2();

                    // Get TimeStamp from Root node
                    timeStamp = xmlWrapper.GetAttrValue("Timestamp");
                    // The root's Text attribute replaces the default title, even when the
                    // attribute comes back empty.
                    this._contactTitle = xmlWrapper.GetAttrValue("Text");

                    // If timeStamp style string is empty or null, this._timeStamp keeps its default value
                    if (!string.IsNullOrEmpty(timeStamp))
                    {
                        try
                        {
                            /*use general culture to transform DateTime*/
                            CultureInfo culture = new CultureInfo("en-US");
                            // Parsed with a fixed en-US culture, so the same file reads the same
                            // way whatever the user's UI culture is. An unparsable value leaves
                            // _timeStamp as it was.
                            this._timeStamp = Convert.ToDateTime(timeStamp, culture);
                        }
                        catch (FormatException)
                        {
                        }
                    }

                    // Each root child is a section. GetChild2 moves the wrapper onto that child,
                    // so the attribute reads and CreateContactCollection below work on the section
                    // node.
                    for (int index = 0; index < xmlWrapper.NumChildren; index++)
                    {
                        if (xmlWrapper.GetChild2(index))
                        {
                            // A section whose Key maps to None matches no case and is skipped.
                            currentContactSection = this.GetContactSectionStyle(xmlWrapper.GetAttrValue("Key"));
                            switch (currentContactSection)
                            {
                                case ContactAndSupportAPI.ContactItemCategory.ContactSony:
                                    this._contactSony = xmlWrapper.GetAttrValue("Text");
                                    // Items are added to the existing collection, not written over
                                    // it. Calling this again without clearing, as DoUpdate does,
                                    // would duplicate entries.
                                    this.CreateContactCollection(this._contactSonyCollection, xmlWrapper);
                                    break;
                                case ContactAndSupportAPI.ContactItemCategory.SonyPartners:
                                    this._sonyPartners = xmlWrapper.GetAttrValue("Text");
                                    this.CreateContactCollection(this._sonyPartnersCollection, xmlWrapper);
                                    break;
                                case ContactAndSupportAPI.ContactItemCategory.OnTheWeb:
                                    this._onTheWebName = xmlWrapper.GetAttrValue("Text");
                                    this.CreateContactCollection(this._onTheWebCollection, xmlWrapper);
                                    break;
                                case ContactAndSupportAPI.ContactItemCategory.MyPELVOVAN:
                                    this._myPELVOVAN = xmlWrapper.GetAttrValue("Text");
                                    this.CreateContactCollection(this._myPELVOVANCollection, xmlWrapper);
                                    break;
                            }
                        }
                        // Moves the wrapper back to the root on every pass, whether or not
                        // GetChild2 succeeded, so the next index is read from the root's children
                        // again.
                        xmlWrapper.GetRoot2();
                    }
                }
            }
        }

        /// <summary>
        /// Chose which style will be used to show Contact section information
        /// </summary>
        /// <param name="key">Accord the key to chose style</param>
        /// <returns>Contact section style</returns>
        private ContactAndSupportAPI.ContactItemCategory GetContactSectionStyle(string key)
        {
            ContactAndSupportAPI.ContactItemCategory contactItemStyle = ContactAndSupportAPI.ContactItemCategory.None;
            // The match is case-insensitive. The file key "myvaio" feeds MyPELVOVAN, and
            // "otherlinks" feeds SonyPartners.
            switch (key.ToLowerInvariant())
            {
                case "contactsony":
                    contactItemStyle = ContactAndSupportAPI.ContactItemCategory.ContactSony;
                    break;
                case "myvaio":
                    contactItemStyle = ContactAndSupportAPI.ContactItemCategory.MyPELVOVAN;
                    break;
                case "ontheweb":
                    contactItemStyle = ContactAndSupportAPI.ContactItemCategory.OnTheWeb;
                    break;
                case "otherlinks":
                    contactItemStyle = ContactAndSupportAPI.ContactItemCategory.SonyPartners;
                    break;
                default:
                    // Any other key, including an empty one, gives None.
                    contactItemStyle = ContactAndSupportAPI.ContactItemCategory.None;
                    break;
            }

            return contactItemStyle;
        }

        /// <summary>
        /// Create Contact Collection
        /// </summary>
        /// <param name="contactCollection">Contact collection pointer</param>
        /// <param name="currentNode">XMLWrapper pointer object</param>
        private void CreateContactCollection(ObservableCollection<ContactAndSupportAPI.ContactItemInformation> contactCollection, XMLWrapper currentNode)
        {
            // Builds one ContactItemInformation for each child of the section node. An item is
            // added only if its own Rule passes and, when it has an address, that address can be
            // resolved.
            XMLWrapper itemnode = new XMLWrapper();
            XMLWrapper attrsNode = null;
            string key = string.Empty;

            for (int inx = 0; inx < currentNode.NumChildren; inx++)
            {
                itemnode = currentNode.GetChild(inx);
                // The item's Key attribute is later used as the name for the registered
                // application path lookup in GetOldAppPath.
                key = itemnode.GetAttrValue("Key");
                // An item with no Rule child counts as passing, because RunRuleAnalyzer returns
                // true for a null node.
                if (this.RunRuleAnalyzer(itemnode.GetChildWithTag("Rule")))
                {
                    ContactAndSupportAPI.ContactItemInformation oneItem = new ContactAndSupportAPI.ContactItemInformation();
                    // An empty LogToMetrics attribute leaves the item's value unset.
                    // GetContactItems then treats it as not logged.
                    string logToMetrics = itemnode.GetAttrValue("LogToMetrics");
                    string id = itemnode.GetAttrValue("Id");
                    oneItem.HtmlValidate = string.Empty;
                    if (!string.IsNullOrEmpty(logToMetrics))
                    {
                        oneItem.LogToMetrics = logToMetrics;
                    }

                    // An empty Id leaves the item's ID at whatever ContactItemInformation sets by
                    // default.
                    if (!string.IsNullOrEmpty(id))
                    {
                        // Both "Other" and "Others" map to ContactId.Other. The match is exact and
                        // case-sensitive, so for example "manual" becomes Unknown.
                        if (id.Equals("Other"))
                        {
                            oneItem.ID = (ContactAndSupportAPI.ContactId.Other);
                        }
                        else if (id.Equals("Others"))
                        {
                            oneItem.ID = (ContactAndSupportAPI.ContactId.Other);
                        }
                        else if (id.Equals("Manual"))
                        {
                            oneItem.ID = ContactAndSupportAPI.ContactId.Manual;
                        }
                        else
                        {
                            oneItem.ID = ContactAndSupportAPI.ContactId.Unknown;
                        }
                    }

                    attrsNode = itemnode.GetChildWithTag("Image");
                    if (attrsNode != null)
                    {
                        oneItem.ContactImage = attrsNode.GetAttrValue("Value");
                    }

                    attrsNode = itemnode.GetChildWithTag("QRImage");
                    if (attrsNode != null)
                    {
                        oneItem.QRImage = attrsNode.GetAttrValue("Value");
                    }

                    // The display name comes from a single Link child if there is one. Otherwise
                    // it comes from the first Links child whose rule passes, and it is empty if
                    // none passes or there are no Links.
                    attrsNode = itemnode.GetChildWithTag("Link");
                    if (attrsNode != null)
                    {
                        oneItem.ContactName = attrsNode.GetAttrValue("Value");
                    }
                    else
                    {
                        attrsNode = itemnode.GetChildWithTag("Links");
                        oneItem.ContactName = this.ChooseOneChild(attrsNode);
                    }

                    // Image, QRImage and Content are optional. A missing child leaves that
                    // property unset.
                    attrsNode = itemnode.GetChildWithTag("Content");
                    if (attrsNode != null)
                    {
                        oneItem.ContactDescription = attrsNode.GetAttrValue("Value");
                    }

                    // A single Url child takes priority over Urls. If that one Url cannot be
                    // resolved, the item is dropped and Urls is never looked at.
                    attrsNode = itemnode.GetChildWithTag("Url");
                    string appPath = string.Empty;
                    bool domainRunSuccessful = false; /*if no url could be resolved, this stays false and the item is not added*/
                    if (attrsNode != null)
                    {
                        string value = string.Empty;
                        // Url values go through Aes.DecryptString before use. Values read from
                        // Links and ChooseOneChild do not.
                        Aes.DecryptString(attrsNode.GetAttrValue("Value"), ref value);
                        // The item's Key is passed so that UrlCheck can fall back to a registered
                        // application path when the value is neither a web address nor a file
                        // under a program directory.
                        if (this.UrlCheck(oneItem, value, key, ref appPath))
                        {
                            domainRunSuccessful = true;
                            oneItem.ContactURL = appPath;
                        }
                    }
                    else
                    {
                        // FirstChild2 moves attrsNode onto its first child. The Rule lookup and
                        // Value read in the loop then apply to the current child, and NextSibling2
                        // moves on to the next one.
                        attrsNode = itemnode.GetChildWithTag("Urls");
                        if (attrsNode != null && attrsNode.FirstChild2())
                        {
                            do
                            {
                                if (this.RunRuleAnalyzer(attrsNode.GetChildWithTag("Rule")))
                                {
                                    // This reuses the logToMetrics variable to hold the raw URL
                                    // value. oneItem.LogToMetrics was already set above, so it is
                                    // not affected.
                                    logToMetrics = attrsNode.GetAttrValue("Value");
                                    string value = string.Empty;
                                    Aes.DecryptString(logToMetrics, ref value);
                                    // The first child that passes its rule and resolves wins. A
                                    // child whose rule passes but whose value does not resolve is
                                    // skipped, and the loop moves on.
                                    if (this.UrlCheck(oneItem, value, key, ref appPath))
                                    {
                                        domainRunSuccessful = true;
                                        oneItem.ContactURL = appPath;
                                        break;
                                    }
                                }
                            }
                            while (attrsNode.NextSibling2());
                        }
                        else
                        {
                            domainRunSuccessful = true; /*item without any url is added as it is*/
                        }
                    }

                    // When a Url or Urls child was present but nothing resolved, the item is left
                    // out of the section.
                    if (domainRunSuccessful)
                    {
                        contactCollection.Add(oneItem);
                    }
                }
            }
        }

        /// <summary>
        /// Points a manual item at the manual html file
        /// </summary>
        /// <param name="oneItem">The contact item</param>
        /// <param name="appPath">Receives the manual html path</param>
        /// <returns>True if the manual html path was found</returns>
        private bool CreatePELVOVANManualItem(ContactAndSupportAPI.ContactItemInformation oneItem, ref string appPath)
        {
            bool result = false;
            string path = string.Empty;
            // Only Manual items are changed. For any other ID, appPath and the item stay as they
            // were.
            if (null != oneItem && oneItem.ID == ContactAndSupportAPI.ContactId.Manual)
            {
                path = this.GetPELVOVANManualHtmlPath();
                // On success the item gets HtmlValidate "True" and the path as its URL, and
                // appPath is set to the same path.
                if (!string.IsNullOrEmpty(path))
                {
                    oneItem.HtmlValidate = "True";
                    oneItem.ContactURL = path;
                    appPath = path;
                    result = true;
                }
            }

            return result;
        }

        /// <summary>
        /// Gets the manual html file path from the language mapping
        /// </summary>
        /// <returns>The manual html file path</returns>
        private string GetPELVOVANManualHtmlPath()
        {
            // The path comes from the registered ILanguageMapping service. Any exception thrown
            // here is caught by the try block around the manual fallback in UrlCheck.
            ILanguageMapping iLanguageMapping = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILanguageMapping>();
            StringBuilder tempFilePath = new StringBuilder(iLanguageMapping.PELVOVANManualFilePath);
            return tempFilePath.ToString();
        }

        /// <summary>
        /// Choose one item from multi items
        /// </summary>
        /// <param name="node">Node</param>
        /// <returns>Node url address</returns>
        private string ChooseOneChild(XMLWrapper node)
        {
            string value = string.Empty;
            // Returns the Value of the first child whose Rule passes, or whose Rule is missing. It
            // returns an empty string if the node is null, has no children, or no child passes.
            if (node != null && node.FirstChild2())
            {
                do
                {
                    if (this.RunRuleAnalyzer(node.GetChildWithTag("Rule")))
                    {
                        value = node.GetAttrValue("Value");
                        break;
                    }
                }
                while (node.NextSibling2());
            }

            return value;
        }

        /// <summary>
        /// Check UrlCheck
        /// </summary>
        /// <param name="urlValue">urlValue</param>
        /// <param name="key">key</param>
        /// <param name="appPath">appPath</param>
        /// <returns>bool</returns>
        private bool UrlCheck(string urlValue, string key, ref string appPath)
        {
            // Resets appPath first, so a failed check never hands back a path from an earlier
            // call. Any exception is swallowed and gives false.
            bool result = false;
            appPath = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(urlValue))
                {
                    // The test is a case-insensitive substring match, so http or mailto may appear
                    // anywhere in the value.
                    if (urlValue.ToLowerInvariant().Contains("http") || urlValue.ToLowerInvariant().Contains("mailto"))
                    {
                        string modelName = string.Empty;
                        IHighPrivilegeCommonFunc iHPCommonFunc = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        if (null != iHPCommonFunc)
                        {
                            iHPCommonFunc.GetModelName(ref modelName);
                        }

                        string temp = modelName.Replace("-", string.Empty);
                        // Replace swaps every occurrence of the *model* token in the value.
                        appPath = urlValue.Replace("*model*", temp);
                        result = true;
                    }
                    else if (this.IsNewPathValid(urlValue, ref appPath))
                    {
                        result = true;
                    }
                    else if (this.GetOldAppPath(key, ref appPath))
                    {
                        result = true;
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Resolves the url or application path of a contact item, falling back to the manual for manual items
        /// </summary>
        /// <param name="oneItem">The contact item</param>
        /// <param name="urlValue">The url or partial application path</param>
        /// <param name="key">Registry key name</param>
        /// <param name="appPath">Receives the resolved path</param>
        /// <returns>True if a path was resolved</returns>
        private bool UrlCheck(ContactAndSupportAPI.ContactItemInformation oneItem, string urlValue, string key, ref string appPath)
        {
            // Works like the three-argument overload, but adds a last step for Manual items that
            // resolve through neither a program directory nor a registered path.
            bool result = false;
            appPath = string.Empty;
            try
            {
                if (!string.IsNullOrEmpty(urlValue))
                {
                    // Web and mail addresses are accepted without checking whether they can be
                    // reached. Only non-web values are checked against the file system.
                    if (urlValue.ToLowerInvariant().Contains("http") || urlValue.ToLowerInvariant().Contains("mailto"))
                    {
                        string modelName = string.Empty;
                        IHighPrivilegeCommonFunc iHPCommonFunc = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
                        if (null != iHPCommonFunc)
                        {
                            iHPCommonFunc.GetModelName(ref modelName);
                        }

                        // Hyphens are stripped from the model name before it replaces the *model*
                        // token, for example "AB-12C" becomes "AB12C".
                        string temp = modelName.Replace("-", string.Empty);
                        appPath = urlValue.Replace("*model*", temp);
                        result = true;
                    }
                    else
                    {
                        // A file found under a program directory is preferred over the path
                        // registered under the item's key.
                        if (this.IsNewPathValid(urlValue, ref appPath))
                        {
                            result = true;
                        }
                        else if (this.GetOldAppPath(key, ref appPath))
                        {
                            result = true;
                        }

                        // Manual fallback order: MANUALPATH under the program directories, then
                        // the launcher path under them or under MANUALKEY, then the HTML manual
                        // from the language mapping. Each later step is tried only when the one
                        // before it fails.
                        if (oneItem.ID == ContactAndSupportAPI.ContactId.Manual && !result)
                        {
                            try
                            {
                                // With an empty key, ExistPelvovanManual can succeed here only
                                // through the program-directory check.
                                if (!this.ExistPelvovanManual(MANUALPATH, string.Empty, ref appPath))
                                {
                                    if (!this.ExistPelvovanManual(MANUALLAUNCHERPATH, MANUALKEY, ref appPath))
                                    {
                                        // CreatePELVOVANManualItem sets the item's URL and
                                        // HtmlValidate itself when it succeeds.
                                        result = this.CreatePELVOVANManualItem(oneItem, ref appPath);
                                    }
                                    else
                                    {
                                        // The launcher path found in appPath becomes the item's
                                        // URL. The caller then sets ContactURL to the same value
                                        // again.
                                        result = true;
                                        oneItem.ContactURL = appPath;
                                    }
                                }
                                else
                                {
                                    // The viewer found under a program directory becomes the
                                    // item's URL.
                                    oneItem.ContactURL = appPath;
                                    result = true;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Get the files full path from registry.
        /// </summary>
        /// <param name="key">Registry key name</param>
        /// <param name="appPath">files the full path</param>
        /// <returns>result</returns>
        private bool GetOldAppPath(string key, ref string appPath)
        {
            // Succeeds only when the lookup returns a non-empty path to a file that exists.
            // File.Exists also returns false for null.
            bool result = false;
            // appPath keeps the looked-up value even when the file does not exist. Callers rely on
            // the return value, not on appPath, to know if it is usable.
            appPath = ExternalAPPpathManager.Instance.GetPathOfAPP(key);
            if (string.Empty != appPath
                && File.Exists(appPath))
            {
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Check the new path whether is exist.
        /// </summary>
        /// <param name="partialPath">file the partial path</param>
        /// <param name="fullPath">files the full path</param>
        /// <returns>if the file exist return true</returns>
        private bool IsNewPathValid(string partialPath, ref string fullPath)
        {
            // Builds the same relative path under three environment folders and returns the first
            // one that exists.
            bool result = true;

            /*Get Program file path*/
            string programFilesPath64 = string.Empty;
            string programFilesPath32 = string.Empty;
            string programDataPath32 = string.Empty;

            // Indexing this table with a missing variable name gives null. The ToString calls
            // below then throw, and the empty catch blocks leave that prefix empty.
            IDictionary environmentVariables = Environment.GetEnvironmentVariables();

            // Find %ProgramFiles(x86)%:  64 bit version of Windows
            try
            {
                // A backslash is added after each folder. For example, C:\Program Files (x86) and
                // Vendor\Tool.exe give C:\Program Files (x86)\Vendor\Tool.exe.
                programFilesPath64 = environmentVariables["ProgramFiles(x86)"].ToString() + "\\";
            }
            catch (Exception)
            {
            }

            // Find %ProgramFiles%:  32 bit version of windows
            try
            {
                // On a 32-bit system ProgramFiles(x86) is usually absent. In that case this prefix
                // is the one that gives the real path.
                programFilesPath32 = environmentVariables["ProgramFiles"].ToString() + "\\";
            }
            catch (Exception)
            {
            }

            try
            {
                // ProgramData is tried last, for files installed outside the program directories.
                programDataPath32 = environmentVariables["ProgramData"].ToString() + "\\";
            }
            catch (Exception)
            {
            }

            // When a prefix stayed empty, its candidate is just the bare relative path, which
            // File.Exists resolves against the current directory.
            programFilesPath64 += partialPath;
            programFilesPath32 += partialPath;
            programDataPath32 += partialPath;
            // Checked in order: ProgramFiles(x86), then ProgramFiles, then ProgramData. If none
            // exists, fullPath is set to empty and the method returns false.
            if (File.Exists(programFilesPath64))
            {
                fullPath = programFilesPath64;
            }
            else if (File.Exists(programFilesPath32))
            {
                fullPath = programFilesPath32;
            }
            else if (File.Exists(programDataPath32))
            {
                fullPath = programDataPath32;
            }
            else
            {
                fullPath = string.Empty;
                result = false;
            }

            return result;
        }

        /// <summary>
        /// Check PELVOVAN manual whether exists.
        /// </summary>
        /// <param name="path">file the partial path</param>
        /// <param name="key">Registry key name</param>
        /// <param name="fullPath">files the full path</param>
        /// <returns>if the file exist return true</returns>
        private bool ExistPelvovanManual(string path, string key, ref string fullPath)
        {
            // Tries the program directories first, then the path registered under key. Any
            // exception is swallowed and gives false.
            bool result = false;
            try
            {
                if (this.IsNewPathValid(path, ref fullPath))
                {
                    result = true;
                }
                else if (this.GetOldAppPath(key, ref fullPath))
                {
                    result = true;
                }
            }
            catch
            {
            }

            return result;
        }

        /// <summary>
        /// Run rule analyzer
        /// </summary>
        /// <param name="ruleNode">XMLWrapper type rule node</param>
        /// <returns>bool: true or false</returns>
        private bool RunRuleAnalyzer(XMLWrapper ruleNode)
        {
            // A missing rule node counts as a pass, so items and URL choices without a Rule are
            // always accepted.
            bool runSucced = true;
            if (ruleNode != null)
            {
                RuleAnalyzer ruleAnalyzer = null;
                // Only the types "MachineID" and "Date" are recognised, and the match is
                // case-sensitive. Any other type leaves ruleAnalyzer null, and the rule is then
                // treated as not matching.
                switch (ruleNode.GetAttrValue("Type"))
                {
                    case "MachineID":
                        ruleAnalyzer = RuleAnalyzerFactory.CreateRuleAnalyzer(ruleNode, RuleAnalyzerCategory.MACHINEID_CHECK);
                        break;
                    case "Date":
                        ruleAnalyzer = RuleAnalyzerFactory.CreateRuleAnalyzer(ruleNode, RuleAnalyzerCategory.DATE_CHECK);
                        break;
                }

                // A rule that is present but of an unknown type fails here instead of throwing.
                runSucced = ruleAnalyzer != null && ruleAnalyzer.RunRuleAnalyzer();
            }

            return runSucced;
        }

        /// <summary>
        /// Do the update when language change
        /// </summary>
        private void DoUpdate()
        {
            // All four collections are cleared first, because GetContactInfo adds to them rather
            // than replacing them.
            this._contactSonyCollection.Clear();
            this._onTheWebCollection.Clear();
            this._myPELVOVANCollection.Clear();
            this._sonyPartnersCollection.Clear();
            // Reloads from the path stored at startup. The file is not chosen again, and section
            // titles change only for sections found in the file.
            this.GetContactInfo();
        }

        /// <summary>
        /// Get data from contact module
        /// </summary>
        /// <param name="config">Config</param>
        /// <returns>config</returns>
        private object ReplayForContactsLoadCompleted(QueryLoadContactsInfoXME config)
        {
            // Sets the query's EventTarget to this class's namespace, ContactAndSupportBL, so the
            // asker can tell where the answer came from.
            config.EventTarget = this.GetType().Namespace;
            // Returns false until PublishToLoadContactsInfo has run on the background thread.
            return this._contactsLoadCompleted;
        }

        #region Get Contacts information method

        /// <summary>
        /// THe method is used to get contact.xml file path and get info from xml. 
        /// </summary>
        private void GetContactInformationAsyn()
        {
            // The steps run in a fixed order: choose the file, parse it, then publish. The publish
            // happens even when no valid file was found and the collections are empty.
            Thread thread = new Thread(() =>
            {
                this._contactsFileFullPath = this.GetContactXMLFilePath();
                this.GetContactInfo();
                this.PublishToLoadContactsInfo();
                return;
            });
            // A background thread does not keep the process alive if the application exits while
            // parsing is still going on.
            thread.IsBackground = true;
            thread.Start();
           
        }

        /// <summary>
        /// Marks loading as finished and tells other modules that contacts are ready.
        /// </summary>
        private void PublishToLoadContactsInfo()
        {
            // The flag is set before publishing, so a subscriber that queries in response to the
            // event already gets true.
            this._contactsLoadCompleted = true;
            LoadContactsInfoParametersXME parameters = new LoadContactsInfoParametersXME()
            {
                EventTarget = "contactsinfoloaded"
            };
            // Subscribers receive the event with EventTarget "contactsinfoloaded". After that,
            // GetContactItems returns the parsed sections.
            CrossModuleCommunication<LoadContactsInfoParametersXME>.Publish(parameters);
        }
        #endregion
    }

    /// <summary>
    /// Rule Analyzer object
    /// </summary>
    public abstract class RuleAnalyzer
    {
        /// <summary>
        /// Backing field for _ruleNode
        /// </summary>
        protected XMLWrapper _ruleNode;

        /// <summary>
        /// Run Rule Analyzer abstract method
        /// </summary>
        /// <returns>Bool true or false</returns>
        public abstract bool RunRuleAnalyzer();
    }
}
