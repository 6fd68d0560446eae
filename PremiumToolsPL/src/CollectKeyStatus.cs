/*
 * Records license-key status snapshots in an XML file under the ProgramData known path. A
 * system-wide named mutex keeps concurrent processes from writing the file at the same time.
 * SaveKeyStatusInfo first trims the existing file with DeleteNoUsedNode, then loads it or builds a
 * fresh root, and finds or creates a parent element. Inside that parent it looks for the entry
 * whose decrypted Key attribute matches the given key, or inserts a new encrypted entry at the
 * front. It then adds a KeyInfo child holding time, status and days remaining to that entry and
 * saves the document.
 */
using System;
using System.Text;
using System.IO;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities.KnownPath;
using System.Xml;
using PELVOVANIntegrations.Tools;
using IoloLicenseStatus = PELVOVANIntegrations.Tools.TalneniaLicenseStatus;
using System.Threading;
using System.Globalization;

namespace PremiumToolsPL
{
    public class CollectKeyStatus
    {
        /// <summary>
        /// Returns true only when the mutex is owned and every step through SaveXml completes; any
        /// exception, including from encryption or file access, is caught and yields false.
        /// parentNodeName names the container element and nodeName the per-key entry elements;
        /// PremiumToolsModuleInit passes "TimingCollects" and "TimingCollect".
        /// </summary>
        public bool SaveKeyStatusInfo(string key, string email, IoloLicenseStatus status, int daysRemaining,
                                       string parentNodeName, string nodeName)
        {
            bool bResult = false;
            bool isOwner = false;
            // Passing true asks for initial ownership; isOwner comes back false when the named
            // mutex already existed, in which case WaitOne below blocks until the current holder
            // releases it.
            using (Mutex mutex = new Mutex(true, "PremiumToolMutex", out isOwner))
            {
                if (isOwner == false)
                {
                    isOwner = mutex.WaitOne();
                }

                // ReleaseMutex in the finally is reached only inside this branch, so it is only
                // called by a thread that owns the mutex.
                if (isOwner == true)
                {
                    try
                    {
                        XMLWrapper licenseConfigFile = new XMLWrapper();
                        KnownPathManager kpm = new KnownPathManager();
                        // The file path is plain string concatenation onto the ProgramData known
                        // path: a fixed subfolder followed by LicenseStatusInfo.xml.
                        string licenseConfigFileFolder = kpm.GetKnownPath(KnownPathManager.PathEnum.ProgramData);
                        licenseConfigFileFolder += @"\Sony Corporation\VAIO Care\PremiumTools\";
                        string licenseConfigFilePath = licenseConfigFileFolder + @"LicenseStatusInfo.xml";

                        if (File.Exists(licenseConfigFilePath))
                        {
                            // Trimming runs before the wrapper loads the file, so the load sees
                            // the shortened document. Worked: a parent with entries [A, B] becomes
                            // [A], and a new entry C inserted later gives [C, A].
                            DeleteNoUsedNode(licenseConfigFilePath, parentNodeName);

                            //Load existing license status file
                            if (!licenseConfigFile.LoadXmlFile(licenseConfigFilePath))
                            {
                                //Delete if not valid
                                File.Delete(licenseConfigFilePath);
                            }
                        }
                        else
                        {
                            //Create folder as required
                            if (!Directory.Exists(licenseConfigFileFolder))
                            {
                                Directory.CreateDirectory(licenseConfigFileFolder);
                            }

                            // For a new file the wrapper is reset and given a RootNode root with
                            // standalone, UTF-8 and version 1.0 settings before anything is added.
                            licenseConfigFile.Clear();

                            // give this doc and identity
                            licenseConfigFile.Tag = "RootNode";
                            licenseConfigFile.Standalone = true;
                            licenseConfigFile.Encoding = "UTF-8";
                            licenseConfigFile.AddAttribute("version", "1.0");
                        }

                        if (!licenseConfigFile.FindChild2(parentNodeName))
                        {
                            // When the parent element is absent it is inserted as the root's first
                            // child, and FindChild2 is called again so the key search below runs
                            // inside it.
                            licenseConfigFile = licenseConfigFile.NewChildToFirst(parentNodeName, "");
                            licenseConfigFile.FindChild2(parentNodeName);
                        }

                        bool bExisting = false;
                        int iCount = licenseConfigFile.NumChildren;
                        XMLWrapper tmpWrapper = new XMLWrapper();
                        // tmpWrapper refers to the same object as licenseConfigFile, so the
                        // XMLWrapper created on the line above is dropped and any cursor movement
                        // made through tmpWrapper also moves licenseConfigFile; the Tag check
                        // before the insert steps back to the parent for that case.
                        tmpWrapper = licenseConfigFile;
                        // The search runs only when the parent's first child is an entry element;
                        // otherwise bExisting stays false and a new entry is added.
                        if (licenseConfigFile.FirstChild().Tag.Equals(nodeName))
                        {
                            for (tmpWrapper.FirstChild2();
                                tmpWrapper != null;
                                tmpWrapper = tmpWrapper.NextSibling())
                            {
                                if (tmpWrapper.Tag.Equals(nodeName))
                                {
                                    // Stored keys are encrypted, so each entry's Key attribute is
                                    // decrypted and compared to the plain key with an ordinal,
                                    // case-sensitive Equals; the loop stops at the first match.
                                    string keyEncryResult = tmpWrapper.GetAttrValue("Key"); string keyDecryRresult = string.Empty;
                                    Aes.DecryptString(keyEncryResult, ref keyDecryRresult);
                                    if (keyDecryRresult.Equals(key))
                                    {
                                        bExisting = true;
                                        break;
                                    }
                                }
                            }
                        }
                        
                        if (!bExisting)
                        {
                            // If the search left the cursor on an entry, GetParent returns to the
                            // parent element so the new entry becomes a sibling rather than a
                            // child.
                            if (licenseConfigFile.Tag.Equals(nodeName))
                            {
                                licenseConfigFile = licenseConfigFile.GetParent();
                            }

                            // New entries go to the front, which is why DeleteNoUsedNode, removing
                            // the last child, removes the entry this method added earliest.
                            licenseConfigFile.NewChildToFirst(nodeName, "");
                            licenseConfigFile.FindChild2(nodeName);

                            string keyEncryResult2 = string.Empty; string encryResult = string.Empty;
                            Aes.EncryptString(key, ref keyEncryResult2);
                            Aes.EncryptString(email, ref encryResult);
                            licenseConfigFile.AddAttribute("Key", keyEncryResult2);
                            licenseConfigFile.AddAttribute("Email", encryResult);
                        }
                        // Each successful call adds one KeyInfo record at the front of the matched
                        // or new entry, so the entry keeps a history with the newest record first.
                        licenseConfigFile.NewChildToFirst("KeyInfo", "");
                        licenseConfigFile.FindChild2("KeyInfo");
                        // InvariantCulture keeps the slashes and colons literal, so the stamp is
                        // yyyy/MM/dd HH:mm:ss in local time on every system locale.
                        licenseConfigFile.AddAttribute("DateTime", DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));
                        // Status is written as the enum member's name via ToString.
                        licenseConfigFile.AddAttribute("Status", status.ToString());
                        licenseConfigFile.AddAttribute("DaysRemaining", daysRemaining.ToString());

                        // save it
                        licenseConfigFile.SaveXml(licenseConfigFilePath);
                        bResult = true;
                    }
                    catch
                    {
                        bResult = false;
                    }
                    finally
                    {
                        mutex.ReleaseMutex();
                    }
                }

            }
            return bResult;
        }

        /// <summary>
        /// Loads the file with XmlDocument and, when the first element named parentNodeName has two
        /// or more child nodes, removes its last child and saves, at most one per call. A missing
        /// file, a missing element or fewer than two children leaves the file untouched, and any
        /// load or save error is swallowed.
        /// </summary>
        public void DeleteNoUsedNode(string statusFile, string parentNodeName)
        {
            try
            {
                if (File.Exists(statusFile))
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(statusFile);
                    XmlNodeList nodes = doc.GetElementsByTagName(parentNodeName);
                    if (nodes.Count > 0)
                    {
                        XmlNode node = nodes[0];
                        // ChildNodes counts every node type under the element, not only elements.
                        if (node.ChildNodes.Count >= 2)
                        {
                            node.RemoveChild(node.LastChild);
                            doc.Save(statusFile);
                        }
                    }
                }
            }
            catch
            {

            }
        }
    }

    internal class Constants
    {
        public const string PLUGIN_NAME = "PremiumTools";
        /// <summary>
        /// Matched exactly against each command-line parameter in
        /// PremiumToolsModuleInit.ParseCommandLine.
        /// </summary>
        public const string COLLECTACTIVESTSTUS = "-collectactivestatus";
    }
}
