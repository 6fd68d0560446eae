/*
 * A command-line tool that performs one maintenance action per run, chosen by its first argument.
 * It can rewrite encrypted features.xml files found under the executable's langregion folder, or
 * replace the features.xml in the application's ProgramData folder with the localized copy. It can
 * also encrypt report and message XML files in place, or end and then disable or delete scheduled
 * tasks whose names contain VKSvc. Each features edit follows one pattern: GetAllPathList fills
 * the static _listResultPath recursively, then each path is decrypted into memory, loaded as XML,
 * changed by attribute, saved, and encrypted back to the same path. Task actions read a
 * comma-separated name list from a native TaskScheduler.dll export and run schtasks.exe through
 * LaunchProgram, waiting for each step. Every action swallows its exceptions, and Main returns 0
 * in all cases.
 */
using System;
using System.IO;
using System.Xml;
using System.Diagnostics;
using System.Text;

using System.Resources;
using System.Runtime.InteropServices;
using System.Linq;
using System.Collections.Generic;
using WelbeLio.Localization;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities.KnownPath;

namespace ChangeConfigSetting
{
    class Program
    {
        /// <summary>
        /// RunIntelMonitor
        /// </summary>
        private const string SettingNodeName = "RunIntelMonitor";

        /// <summary>
        /// PELVOVAN Performance Monitor
        /// </summary>
        private const string SettingNewNodeName = "RunPerfMonitor";

        /// <summary>
        /// Value
        /// </summary>
        private const string MetricsValue = "value";

        /// <summary>
        /// List Path Result
        /// </summary>
        private static List<String> _listResultPath = new List<String>();


        /// <summary>
        /// Enable collect
        /// </summary>
        private static bool enableCollect = true;

        /// <summary>
        /// GetAllTaskName: Get all task
        /// </summary>
        /// <returns></returns>
        [DllImport("TaskScheduler.dll")]
        private static extern IntPtr GetAllTaskName();
        /// <summary>
        /// Only args[0] is examined, compared case-insensitively after ToLowerInvariant, so
        /// "/METRICS" and "/metrics" both select ModifyFeaturesSetting. No arguments, or an
        /// unrecognized first argument, does nothing and still returns 0.
        /// </summary>
        static int Main(string[] args)
        {
            if (args.Length > 0)
            {
                if (args[0].ToLowerInvariant().Equals("/metrics"))
                {
                    ModifyFeaturesSetting();
                }
                else if (args[0].ToLowerInvariant().Equals("/vudisable"))
                {
                    CopyFeaturesXml();
                }
                else if (args[0].ToLowerInvariant().Equals("/disablevaioupdate"))
                {
                    ModifyFeaturesSettingForNonGURU();
                }
                else if (args[0].ToLowerInvariant().Equals("/security"))
                {
                    // "/security" runs both encryptions in sequence. EncryptMessage still runs
                    // when EncryptStatusReport hits an error, because each method catches its own
                    // exceptions.
                    EncryptStatusReport();
                    EncryptMessage();
                }
                else if (args[0].ToLowerInvariant().Equals("/disable"))
                {
                    DisableVKTask();                   
                }
                else if (args[0].ToLowerInvariant().Equals("/delete"))
                {
                    DeleteVKTask();
                }
            }
            return 0;
        }

        /// <summary>
        /// Copy features from Lang to ProgramData
        /// </summary>
        private static void CopyFeaturesXml()
        {
            // Deletion comes before the copy because File.Copy without the overwrite flag throws
            // when the target exists. If the localized source is missing, the target is left
            // deleted and nothing replaces it.
            try
            {
                KnownPathManager knownPathManager = new KnownPathManager();
                String appDataFolder = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData) + "\\Sony Corporation\\PELVOVAN Care\\";
                String configFileFeatures = appDataFolder + "features.xml";

                if (File.Exists(configFileFeatures))
                {
                    File.Delete(configFileFeatures);
                }

                ILocalizationSupport localizationSupport = new LocalizationSupport();
                String toConfigFileName = localizationSupport.GetLangPath() + @"\features.xml";

                if (File.Exists(toConfigFileName))
                {
                    File.Copy(toConfigFileName, configFileFeatures);
                }           
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Get Enable Collect value
        /// </summary>
        private static void GetEnablePerformanceValue()
        {
            // Reads the collect flag into the static enableCollect, which keeps its default of
            // true unless a matching node is found. When the settings file is absent from
            // ProgramData, it is first seeded from the localized copy under GetLangPath().
            try
            {
                KnownPathManager knownPathManager = new KnownPathManager();
                String appDataFolder = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData) + "\\Sony Corporation\\PELVOVAN Care\\";

                String configFile = appDataFolder + "Config\\OneClickCareSetting.config";

                if (!File.Exists(configFile))
                {
                    ILocalizationSupport localizationSupport = new LocalizationSupport();
                    String toConfigFile = localizationSupport.GetLangPath() + @"\Config\OneClickCareSetting.config";
                    if (File.Exists(toConfigFile))
                    {
                        File.Copy(toConfigFile, configFile);
                    }
                }

                // If neither the ProgramData file nor the localized source existed, this
                // constructor throws. The outer catch then leaves enableCollect unchanged.
                StreamReader configurationFiles = new StreamReader(configFile);

                // xmlReader creation
                XmlReader xmlReader = XmlReader.Create(configurationFiles);

                // parse the xml file
                while (xmlReader.Read())
                {
                    try
                    {
                        // Both node names are tested on every node, so whichever of RunPerfMonitor
                        // or RunIntelMonitor appears first in document order decides the value,
                        // and the break stops the scan.
                        if (xmlReader.Name.Equals(SettingNewNodeName))
                        {
                            // A missing value attribute falls back to "False" (false.ToString()),
                            // giving false. Boolean.Parse accepts "true" or "True" but throws on
                            // text such as "1". The inner catch swallows that and the scan moves
                            // on to the next node.
                            string lastRunValueAsString = xmlReader[MetricsValue] ?? false.ToString();

                            enableCollect = Boolean.Parse(lastRunValueAsString);
                            break;
                        }
                        else if (xmlReader.Name.Equals(SettingNodeName))
                        {
                            string lastRunValueAsString = xmlReader[MetricsValue] ?? false.ToString();

                            enableCollect = Boolean.Parse(lastRunValueAsString);
                            break;
                        }
                    }
                    catch
                    {
                    }
                }

                configurationFiles.Close();
                xmlReader.Close();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Search file in a folder
        /// </summary>
        /// <param name="pathSearch">Folder path</param>
        private static void GetAllPathList(string pathSearch)
        {
            // Walks the tree depth-first, adding matching files of a folder before descending into
            // its subfolders. Results accumulate in the shared static list, so callers must Clear
            // it first.
            string fileName = "features.xml";
            try
            {
                DirectoryInfo di = new DirectoryInfo(pathSearch);
                DirectoryInfo[] dirInfos = di.GetDirectories();

                FileInfo[] fileInfos = di.GetFiles();
                foreach (FileInfo file in fileInfos)
                {
                    // The match is a case-insensitive suffix test on the full path. "Features.XML"
                    // matches, and so does any name ending in features.xml, such as
                    // "oldfeatures.xml".
                    if (file.FullName.ToLowerInvariant().EndsWith(fileName))
                    {
                        _listResultPath.Add(file.FullName.Trim());
                    }
                }

                foreach (var dir in dirInfos)
                {
                    // An exception in one folder, such as denied access, abandons that folder's
                    // remaining subfolders. Paths already added stay in the list.
                    GetAllPathList(dir.FullName);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// ModifyFeaturesSetting: Modify for features.xml
        /// </summary>
        /// <returns>Return true or false</returns>
        private static bool ModifyFeaturesSetting()
        {
            // returnValue is never set to true here, so callers receive false even after files are
            // rewritten.
            bool returnValue = false;

            XmlDocument myXmlDocument = new XmlDocument();
            // Clearing the resolver keeps Load from fetching external DTDs or entities referenced
            // by the decrypted XML.
            myXmlDocument.XmlResolver = null;
            XmlNode myRootNode;
            XmlNode firstLevel;
            string strBaseDir = AppDomain.CurrentDomain.BaseDirectory.ToString();
            _listResultPath.Clear();

            GetAllPathList(strBaseDir + "langregion");
            string pathFile = string.Empty;
            try
            {
                // The try wraps the whole loop, so the first failing file, for example a top-level
                // child without a Name or Enabled attribute, stops processing of all later paths.
                // Files already rewritten stay changed.
                for (int i = 0; i < _listResultPath.Count; i++)
                {
                    pathFile = _listResultPath[i];
                    if (!string.IsNullOrEmpty(pathFile) && File.Exists(pathFile))
                    {
                        // Decrypt feature.xml from Lang folder
                        MemoryStream outStream = new MemoryStream();
                        Aes.DecryptFile(pathFile, ref outStream);
                        // One XmlDocument is reused for every path; Load replaces its previous
                        // content each time.
                        myXmlDocument.Load(outStream);
                        outStream.Dispose();

                        myRootNode = myXmlDocument.DocumentElement;
                        if (myRootNode != null && myRootNode.HasChildNodes)
                        {
                            firstLevel = myRootNode.FirstChild;
                            do
                            {
                                // Only direct children of the root are visited. A "Metrics" node
                                // with Enabled="false" is switched on and a "MetricsImprovement"
                                // node with Enabled="true" is switched off; other values leave the
                                // node untouched.
                                if (firstLevel.Attributes["Name"].Value.ToString() == "Metrics" && firstLevel.Attributes["Enabled"].Value.ToString() == "false")
                                {
                                    XmlAttribute attributeEnable = myXmlDocument.CreateAttribute("Enabled");
                                    attributeEnable.Value = "true";
                                    // XmlAttributeCollection.Append removes an existing attribute
                                    // of the same name before adding the new one, so this replaces
                                    // Enabled rather than duplicating it.
                                    firstLevel.Attributes.Append(attributeEnable);
                                }
                                else if (firstLevel.Attributes["Name"].Value.ToString() == "MetricsImprovement" && firstLevel.Attributes["Enabled"].Value.ToString() == "true")
                                {
                                    XmlAttribute attributeEnable = myXmlDocument.CreateAttribute("Enabled");
                                    attributeEnable.Value = "false";
                                    firstLevel.Attributes.Append(attributeEnable);
                                }
                                firstLevel = firstLevel.NextSibling;
                            }
                            while (firstLevel != null);

                            // The plain XML is written to the same path first, and then encrypted
                            // over itself, so the file is briefly unencrypted on disk. A file
                            // whose root has no children is neither saved nor re-encrypted.
                            myXmlDocument.Save(pathFile);

                            //Encrypt the file
                            Aes.EncryptFile(pathFile, pathFile);
                        }
                    }
                }
            }
            catch
            {
            }

            return returnValue;
        }

        /// <summary>
        /// Changes the features settings for non guru.
        /// </summary>
        /// <returns></returns>
        private static bool ModifyFeaturesSettingForNonGURU()
        {
            // Returns true only when every found path has been processed without an exception,
            // including the case where no features.xml was found at all.
            bool returnValue = false;
            XmlDocument myXmlDocument = new XmlDocument();
            myXmlDocument.XmlResolver = null;
            XmlNode myRootNode;
            XmlNode firstLevel;

            string strBaseDir = AppDomain.CurrentDomain.BaseDirectory.ToString();
            _listResultPath.Clear();

            GetAllPathList(strBaseDir + "langregion");
            string pathFile = string.Empty;
            try
            {
                for (int i = 0; i < _listResultPath.Count; i++)
                {
                    pathFile = _listResultPath[i];
                    if (!string.IsNullOrEmpty(pathFile) && File.Exists(pathFile))
                    {
                        // Decrypt feature.xml from Lang folder
                        MemoryStream outStream = new MemoryStream();                        
                        Aes.DecryptFile(pathFile, ref outStream);
                        myXmlDocument.Load(outStream);
                        outStream.Dispose();

                        myRootNode = myXmlDocument.DocumentElement;
                        if (myRootNode != null && myRootNode.HasChildNodes)
                        {
                            firstLevel = myRootNode.FirstChild;
                            do
                            {
                                // Looks for the top-level child named "MiteVelUpdate" that has
                                // children. The first child of its ConfigOptions element is the
                                // option changed; a missing ConfigOptions throws and ends the
                                // whole run through the outer catch.
                                if (firstLevel.Attributes["Name"].Value.ToString().Equals("MiteVelUpdate") && firstLevel.HasChildNodes)
                                {
                                    XmlNode secondLevel = firstLevel.SelectSingleNode("ConfigOptions");
                                    secondLevel = secondLevel.FirstChild;
                                    // Only a Value of exactly "true" is flipped to "false", and
                                    // the break then leaves the sibling loop. If Value is anything
                                    // else, the scan continues with later siblings.
                                    if (secondLevel.Attributes["Value"].Value.ToString().Equals("true"))
                                    {
                                        XmlAttribute attributeValue = myXmlDocument.CreateAttribute("Value");
                                        attributeValue.Value = "false";
                                        secondLevel.Attributes.Append(attributeValue);
                                        break;
                                    }
                                }

                                firstLevel = firstLevel.NextSibling;
                            }
                            while (firstLevel != null);

                            // Saving and re-encrypting happen whether or not any value changed, so
                            // an unchanged file is still rewritten.
                            myXmlDocument.Save(pathFile);

                            //Encrypt the file
                            Aes.EncryptFile(pathFile, pathFile);
                        }
                    }
                }
                returnValue = true;
            }
            catch (Exception)
            {                
            }

            return returnValue;
        }
        /// <summary>
        /// LaunchProgram: Run a commandline
        /// </summary>
        /// <param name="command">The commandline Run</param>
        /// <param name="cmdLine">parameter</param>
        /// <param name="startupPath">The folder chosen when running the commandline</param>
        /// <param name="waitForWindow">Identify whether to wait or not</param>
        /// <returns>Return the result after running the commandline</returns>
        private static string LaunchProgram(string command, string cmdLine, string startupPath, bool waitForWindow)
        {
            string returnText = string.Empty;

            try
            {
                string strBaseDir = AppDomain.CurrentDomain.BaseDirectory.ToString();

                using (Process myProcess = new Process())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo(command)
                    {
                        WorkingDirectory = string.IsNullOrEmpty(startupPath) ? strBaseDir : startupPath,
                        Arguments = cmdLine,
                        UseShellExecute = true,
                        RedirectStandardOutput = false,
                        CreateNoWindow = true,
                        WindowStyle = ProcessWindowStyle.Hidden
                    };

                    myProcess.StartInfo = startInfo;
                    myProcess.Start();

                    // Waiting makes consecutive calls run strictly in order. The using block
                    // disposes the Process handle but does not stop a process that is still
                    // running.
                    if (waitForWindow)
                    {
                        myProcess.WaitForExit();
                    }
                }
            }
            catch
            {
            }

            return returnText;
        }

        /// <summary>
        /// EncryptStatusReport: Encrypt ReportX.xml 
        /// </summary>
        private static void EncryptStatusReport()
        {
            try
            {
                KnownPathManager knownPathManager = new KnownPathManager();
                String appDataFolder = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData) + "\\Sony Corporation\\PELVOVAN Care\\";
                string reportFolder = appDataFolder + "report";

                if (Directory.Exists(reportFolder))
                {
                    // Only files directly in the report folder whose names match Report*.xml are
                    // encrypted. Each one is passed as both source and destination, with UTF-8
                    // encoding.
                    string[] myListFile = Directory.GetFiles(reportFolder, "Report*.xml", SearchOption.TopDirectoryOnly);

                    for (int i = 0; i < myListFile.Length; i++)
                    {
                        // Encrypt file
                        Aes.EncryptFile(myListFile[i], myListFile[i], Encoding.UTF8);
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// EncryptMessage: Encrypt file Message.xml 
        /// </summary>
        private static void EncryptMessage()
        {
            try
            {
                KnownPathManager knownPathManager = new KnownPathManager();
                String appDataFolder = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData) + "\\Sony Corporation\\PELVOVAN Care\\";
                // Message.xml is encrypted in place only if it exists; a missing file is a silent
                // no-op.
                string pathFile = appDataFolder + "Message.xml";

                if (File.Exists(pathFile))
                {
                    Aes.EncryptFile(pathFile, pathFile, Encoding.UTF8);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stop and disable the VKSvc scheduled tasks
        /// </summary>
        private static void DisableVKTask()
        {
            try
            {
                // The native export returns a pointer to a UTF-16 string of task names separated
                // by commas. A null pointer gives a null string, which the emptiness check skips.
                IntPtr ptr = GetAllTaskName();
                string AllTask = Marshal.PtrToStringUni(ptr);
                if (!string.IsNullOrEmpty(AllTask))
                {
                    string[] tasks = AllTask.Split(new char[] { ',' });
                    KnownPathManager knownPathManager = new KnownPathManager();
                    string exeFile = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.system32) + "\\schtasks.exe";
                    string cmdLine = string.Empty;
                    string cmdDisable = "/change /TN \"Sony Corporation\\PELVOVAN Care\\{0}\" /disable";
                    string cmdEnd = "/end /TN \"Sony Corporation\\PELVOVAN Care\\{0}\"";
                    foreach (string s in tasks)
                    {
                        // A name must contain "VKSvc" and no double quote, because a quote would
                        // break the quoted /TN argument. For example, "VKSvc_Daily,Other" yields
                        // only VKSvc_Daily, and empty entries from ",," are skipped.
                        if (!string.IsNullOrEmpty(s) && s.Contains("VKSvc") && !s.Contains("\""))
                        {
                            // The task is ended first so a running instance stops before it is
                            // disabled. Each schtasks call waits for exit, so /change never
                            // overlaps /end.
                            cmdLine = string.Format(cmdEnd, s);
                            LaunchProgram(exeFile, cmdLine, string.Empty, true);
                            cmdLine = string.Format(cmdDisable, s);
                            LaunchProgram(exeFile, cmdLine, string.Empty, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stop and delete the VKSvc scheduled tasks
        /// </summary>
        private static void DeleteVKTask()
        {
            try
            {
                // Uses the same name list and filter as DisableVKTask. The difference is that the
                // final step deletes the task, and /F suppresses schtasks' confirmation prompt.
                IntPtr ptr = GetAllTaskName();
                string AllTask = Marshal.PtrToStringUni(ptr);
                if (!string.IsNullOrEmpty(AllTask))
                {
                    string[] tasks = AllTask.Split(new char[] { ',' });
                    KnownPathManager knownPathManager = new KnownPathManager();
                    string exeFile = knownPathManager.GetKnownPath(KnownPathManager.PathEnum.system32) + "\\schtasks.exe";
                    string cmdLine = string.Empty;
                    string cmdDelete = "/delete /TN \"Sony Corporation\\PELVOVAN Care\\{0}\" /F";
                    string cmdEnd = "/end /TN \"Sony Corporation\\PELVOVAN Care\\{0}\"";
                    foreach (string s in tasks)
                    {
                        if (!string.IsNullOrEmpty(s) && s.Contains("VKSvc") && !s.Contains("\""))
                        {
                            // Ending before deleting stops any running instance of the task. Both
                            // calls wait, so the delete always follows the end. A failure to end
                            // is not detected, because LaunchProgram reports no exit code.
                            cmdLine = string.Format(cmdEnd, s);
                            LaunchProgram(exeFile, cmdLine, string.Empty, true);
                            cmdLine = string.Format(cmdDelete, s);
                            LaunchProgram(exeFile, cmdLine, string.Empty, true);
                        }
                    }
                }
            }
            catch
            {
            }
        }
    }
}
