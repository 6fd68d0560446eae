/*
 * Builds the list of hot-topic messages for the user's culture from a locally stored encrypted XML
 * file, which is refreshed from the update server first. GetTopicMessages maps the current culture
 * folder to a country and language key, then calls DownloadXmlFromServer. That method downloads to
 * a temporary file and encrypts it with AES into the hot-topics file path. GetTopicMessages then
 * decrypts that file and walks the hottopics/item/region/language nodes, producing one
 * TopicMessage per item that matches. The two methods share only the file paths. Failures in
 * either step are swallowed, so the result may be empty or partial.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System;
using WelbeLio.HighPrivilegeCommonFunc;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;
using static WelbeLio.App.AppCore;
using VCUtilities = MiteVel.Utilities.VCUtilities;

namespace MessageBL
{
    /// <summary>
    /// Plain holder for one topic. Title and Desciption are stored HTML-decoded; the other values
    /// are kept as read from the XML.
    /// </summary>
    public struct TopicMessage
    {
        private string id;
        private string datePost;
        private string priority;
        private string iconURL;
        private string title;
        private string desciption;
        private string url;

        public string ID
        {
            get { return id; }
            set { id = value; }
        }

        public string DatePost
        {
            get { return datePost; }
            set { datePost = value; }
        }

        public string Priority
        {
            get { return priority; }
            set { priority = value; }
        }

        public string IconURL
        {
            get { return iconURL; }
            set { iconURL = value; }
        }

        public string Title
        {
            get { return title; }
            set { title = value; }
        }

        public string Desciption
        {
            get { return desciption; }
            set { desciption = value; }
        }

        public string URL
        {
            get { return url; }
            set { url = value; }
        }
    };

    public class HotTopics
    {
        /// <summary>
        /// Has a leading backslash so it can be appended directly to the hot-topics folder path.
        /// </summary>
        private const string TEMP_FILE = "\\temp.xml";

        /// <summary>
        /// Resolved once per instance. When it is null, DownloadXmlFromServer skips the download
        /// and leaves any existing file untouched.
        /// </summary>
        private IHighPrivilegeCommonFunc _ihighPivilege = ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();

        public HotTopics()
        {

        }

        /// <summary>
        /// Returns every item whose region matches the user's country and which has a usable
        /// language node, in document order. Returns an empty array when no file exists, the
        /// content is empty, or nothing matches.
        /// </summary>
        public TopicMessage[] GetTopicMessages()
        {
            List<TopicMessage> topicList = new List<TopicMessage>();

            #region Generate key data for choosing the right topic message

            #region Obtain current UI culture support the VUE list

            // Maps the culture folder to keys: fr-CA gives CA/FR, en-CA gives CA/EN, es-MX gives
            // LA/ES and pt-BR gives BR/PT. Any other value falls back to US/EN.
            string strCurRegion = VCUtilities.VCCommonFunc.Instance.CultureFolder;

            string strMatchCountry = string.Empty;
            string strMatchLanguage = string.Empty;
            if (strCurRegion == "fr-CA") //Special handle Canada French users get from CA-FR folder
            {
                strMatchCountry = "CA";
                strMatchLanguage = "FR";
            }
            else if (strCurRegion == "en-CA") //Special handle Canada English users get from CA-En folder
            {
                strMatchCountry = "CA";
                strMatchLanguage = "EN";
            }
            else if (strCurRegion == "es-MX")
            {
                strMatchCountry = "LA";
                strMatchLanguage = "ES";
            }
            else if (strCurRegion == "pt-BR")
            {
                strMatchCountry = "BR";
                strMatchLanguage = "PT";
            }
            else
            {
                //Get the match Country Key
                strMatchCountry = "US";

                //Get the match Language Key
                strMatchLanguage = "EN";
            }
            
            #endregion

            #endregion

            #region Get from server firstly

            // Its result is ignored; the code reads whatever file is on disk afterwards, whether
            // freshly downloaded or left from before.
            DownloadXmlFromServer();
            
            #endregion

            if (File.Exists(VCPathManager.hottopicsFilePath))
            {
                //Cook content
                string strContent = string.Empty;
                try
                {
                    // Tries AES first; a FormatException from it switches to RSA decryption, which
                    // writes into the same variable.
                    strContent = Aes.GetDecryptedContent(VCPathManager.hottopicsFilePath);
                }
                catch (System.FormatException)
                {
                    Rsa.DecryptFileToString(VCPathManager.hottopicsFilePath, out strContent);
                }                
                
                if (!string.IsNullOrEmpty(strContent))
                {
                    // Any parsing exception is swallowed; topics already added before it are still
                    // returned.
                    try
                    {
                        #region Parse XML and Get result
                        XMLWrapper doc = new XMLWrapper();
                        doc.LoadXml(strContent);
                        XMLWrapper rootNode = doc.FindChild("hottopics");
                        if (rootNode != null)
                        {
                            rootNode = rootNode.FindChild("item");
                            while (rootNode != null)
                            {
                                // A fresh struct per item, so no field leaks from one item into
                                // the next.
                                TopicMessage result = new TopicMessage();
                                XMLWrapper regionNode = rootNode.GetChildWithTag("region");
                                // Only the first region whose id equals the country key is
                                // considered; later regions of the same item are not examined.
                                while (regionNode != null)
                                {
                                    if (strMatchCountry == regionNode.GetAttrValue("id"))
                                    {
                                        // Try to match strMatchLanguage
                                        XMLWrapper languageNode = regionNode.GetChildWithTag("language");
                                        XMLWrapper defaultLanguageNode = null;
                                        // An exact language match wins and stops the search.
                                        // Otherwise the last EN node seen is kept as a fallback.
                                        // Example: with key FR and nodes EN then FR, EN is kept
                                        // first and then replaced by FR. With key PT and only an
                                        // ES node, nothing is kept and the item is skipped.
                                        while (languageNode != null)
                                        {
                                            if (strMatchLanguage == languageNode.GetAttrValue("id"))
                                            {
                                                defaultLanguageNode = languageNode;
                                                break;
                                            }

                                            if ("EN" == languageNode.GetAttrValue("id"))
                                            {
                                                defaultLanguageNode = languageNode;
                                            }

                                            // Next lanauage node
                                            languageNode = languageNode.NextSibling();
                                        }

                                        // Matched
                                        if (defaultLanguageNode != null)
                                        {
                                            // ID, date, priority and icon come from the item node;
                                            // title, description and link come from the chosen
                                            // language node.
                                            result.ID = rootNode.GetAttrValue("id");
                                            result.DatePost = rootNode.GetAttrValue("datepost");
                                            result.Priority = rootNode.GetAttrValue("priority");
                                            result.IconURL = rootNode.GetChildContent("iconurl");
                                            result.Title = System.Web.HttpUtility.HtmlDecode(defaultLanguageNode.GetChildContent("title"));
                                            result.Desciption = System.Web.HttpUtility.HtmlDecode(defaultLanguageNode.GetChildContent("description"));
                                            result.URL = defaultLanguageNode.GetChildContent("url");

                                            topicList.Add(result);
                                        }
                                    
                                        // Matched finish
                                        break;                                        
                                    }
                                    
                                    // Next region node
                                    regionNode = regionNode.NextSibling();
                                }

                                // Next item node
                                rootNode = rootNode.NextSibling();
                            }
                        }
                        #endregion
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }

            return topicList.ToArray();
        }

        /// <summary>
        /// Returns true only when the download reports 0; any exception is swallowed and yields
        /// false.
        /// </summary>
        private bool DownloadXmlFromServer()
        {
            bool bret = false;
            try
            {
                string sbModelName = string.Empty;
                // The model name is filled through the ref argument and is required to build the
                // URL. Without it nothing is deleted or downloaded.
                if ((_ihighPivilege != null) && _ihighPivilege.GetModelName(ref sbModelName))
                {
                    String url = VCUtilities.VCCommonFunc.Instance.GetUpdateServerUrl();
                    StringBuilder sbURL = new StringBuilder(url);
                    // The model name is appended directly to the server URL, with no separator
                    // added here.
                    sbURL.Append(sbModelName);
                    String strURL = sbURL.ToString();

                    AsyncWeb web = new AsyncWeb();

                    // Placeholder value; it is overwritten by the result of Download.
                    int iRetryDownload = 1;
                    // Remove the old files
                    if (Directory.Exists(VCPathManager.HotTopicFolderPath))
                    {
                        // Clean folder, if connect succed, we enrich the folder
                        if (File.Exists(VCPathManager.hottopicsFilePath))
                        {
                            // The old file is removed before downloading. If the download then
                            // fails, no file remains and GetTopicMessages returns an empty array.
                            File.Delete(VCPathManager.hottopicsFilePath);
                        }

                        if (File.Exists(VCPathManager.HotTopicFolderPath + TEMP_FILE))
                        {
                            File.Delete(VCPathManager.HotTopicFolderPath + TEMP_FILE);
                        }
                    }
                    else
                    {
                        // Ensures the folder exists, so the download can write the temporary file
                        // into it.
                        Directory.CreateDirectory(VCPathManager.HotTopicFolderPath);
                    }

                    // Download writes into the temporary file; the code treats a return of 0 as
                    // success.
                    iRetryDownload = web.Download(strURL, VCPathManager.HotTopicFolderPath + TEMP_FILE);

                    // Download OK
                    if (iRetryDownload == 0)
                    {
                        bret = true;
                        // Only a successful download is encrypted into the file that
                        // GetTopicMessages reads.
                        Aes.EncryptFile(VCPathManager.HotTopicFolderPath + TEMP_FILE, VCPathManager.hottopicsFilePath);
                    }

                    // Removes the unencrypted temporary file whether or not the download
                    // succeeded.
                    if (File.Exists(VCPathManager.HotTopicFolderPath + TEMP_FILE))
                    {
                        File.Delete(VCPathManager.HotTopicFolderPath + TEMP_FILE);
                    }
                }
            }
            catch
            {               
            }     
                
            return bret;
        }
    }
}
