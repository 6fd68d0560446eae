/*
 * Computes every fixed file and folder location once, when the class is first used, and exposes
 * each through a read-only static property. Data paths sit under a shared ProgramData subfolder
 * that GetUserDatapath looks up through KnownPathManager and creates if missing. Program paths sit
 * under the application base directory. Each path is a plain string concatenation, so a folder
 * value must end with a backslash for the names joined to it to land inside that folder.
 */
using System;
using System.IO;
using MiteVel.Utilities.VCUtilities.KnownPath;

namespace MiteVel.Utilities.VCUtilities
{
    /// <summary>
    /// Fixed file locations of PELVOVAN Care: data files under the shared ProgramData folder,
    /// program files beside the executable. Folder paths end with a backslash.
    /// </summary>
    public class VCPathManager
    {
        #region member variable

        /// <summary>
        /// Static initializers run in textual order, so this field must stay above every field
        /// built from it. A dependent field moved above it would read null and reduce to its suffix
        /// alone.
        /// </summary>
        private static string _VCProgramDataPath
            = VCPathManager.GetUserDatapath();
        /// <summary>
        /// Names are appended with no separator, so this relies on the base directory ending with a
        /// backslash: "C:\App\" gives "C:\App\PathConfig.xml".
        /// </summary>
        private static string _VCProgramFilesPath
            = AppDomain.CurrentDomain.BaseDirectory.ToString();

        private static string _LocalPageTemp
                    = _VCProgramDataPath + @"LocalPageTemp.html";
        private static string _LocalPage
                    = _VCProgramDataPath + @"LocalPage.html";
        private static string _reportFolderPath
                    = _VCProgramDataPath + @"Report\";
        private static string _htmlReportFolderPath
                    = _VCProgramDataPath + @"HtmlReport\";
        private static string _hddDiagnosticsReportFolderPath
                    = _VCProgramDataPath + @"HddDiagnosticsReport\";
        private static string _hotTopicFolderPath
                    = _VCProgramDataPath + @"HotTopics\";
        /// <summary>
        /// Built from the HotTopics folder field rather than the data root, so the file sits inside
        /// that folder and depends on that field being initialized first.
        /// </summary>
        private static string _hottopicsFilePath
                    = _hotTopicFolderPath + @"hottopics.xml";
        private static string _vcMessageXmlFilePath
                    = _VCProgramDataPath + @"Message.xml";
        private static string _metricsFilePath
                    = _VCProgramDataPath + @"Metrics.dat";
        private static string _configurationXmlFilePath
                    = _VCProgramFilesPath + @"PathConfig.xml";
        private static string _contactsXSDFilePath
                    = _VCProgramFilesPath + @"Contacts.xsd";
        private static string _langRegionFolderPath
                    = _VCProgramFilesPath + @"langregion\";
        private static string _launchProcessBatPath
                    = _VCProgramFilesPath + @"LaunchProcess.bat";
        private static string _ignoreListFilePath
                    = _VCProgramFilesPath + @"IgnoreList.xml";
        private static string _legacyFlagFile
                    = _VCProgramFilesPath + @"Legacy.flag";
        #endregion

        /// <summary>
        /// Returns the ProgramData subfolder with a trailing backslash, creating the folder if
        /// needed. Any failure returns an empty string.
        /// </summary>
        private static string GetUserDatapath()
        {
            // If ProgramData cannot be resolved, this empty value is returned and every data path
            // becomes relative, for example "Report\" against the current directory.
            string sharedLocalFilePath = string.Empty;

            // This runs inside the type initializer, and the catch keeps any exception from
            // surfacing as a TypeInitializationException on the first use of the class.
            try
            {
                KnownPathManager pathManager = new KnownPathManager();
                string programDataPath = pathManager.GetKnownPath(KnownPathManager.PathEnum.ProgramData);
                if (!string.IsNullOrEmpty(programDataPath))
                {
                    // The known-folder path has no trailing separator, so a backslash goes before
                    // the subfolders and another after them. "C:\ProgramData" thus yields a path
                    // ending in a backslash.
                    sharedLocalFilePath = programDataPath + @"\Sony Corporation\PELVOVAN Care" + @"\";

                    if (!Directory.Exists(sharedLocalFilePath))
                    {
                        // If this throws, the path has already been assigned, so it is still
                        // returned even though the folder may not exist.
                        Directory.CreateDirectory(sharedLocalFilePath);
                    }
                }
            }
            catch
            { // do nothing
            }

            return sharedLocalFilePath;
        }

        public static string VCProgramDataPath
        {
            get { return _VCProgramDataPath; }
        }

        public static string VCProgramFilesPath
        {
            get { return _VCProgramFilesPath; }
        }

        public static string LocalPageTemp
        {
            get { return _LocalPageTemp; }
        }

        public static string LocalPage
        {
            get { return _LocalPage; }
        }

        public static string ReportFolderPath
        {
            get { return _reportFolderPath; }
        }

        public static string HtmlReportFolderPath
        {
            get { return _htmlReportFolderPath; }
        }

        public static string HddDiagnosticsReportFolderPath
        {
            get { return _hddDiagnosticsReportFolderPath; }
        }

        public static string HotTopicFolderPath
        {
            get { return _hotTopicFolderPath; }
        }

        public static string hottopicsFilePath
        {
            get { return _hottopicsFilePath; }
        }

        public static string VCMessageXmlFilePath
        {
            get { return _vcMessageXmlFilePath; }
        }

        public static string MetricsFilePath
        {
            get { return _metricsFilePath; }
        }

        /// <summary>
        /// Base of the Contact folder tree (Contact\langregion\region\culture\Contacts.xml).
        /// </summary>
        public static string ContactXmlFilePath
        {
            // Returns the data root itself; callers append the Contact subtree to it.
            get { return _VCProgramDataPath; }
        }

        public static string ConfigurationXmlFilePath
        {
            get { return _configurationXmlFilePath; }
        }

        public static string ContactsXSDFilePath
        {
            get { return _contactsXSDFilePath; }
        }

        public static string LangRegionFolderPath
        {
            get { return _langRegionFolderPath; }
        }

        public static string LaunchProcessBatPath
        {
            get { return _launchProcessBatPath; }
        }

        public static string IgnoreListFilePath
        {
            get { return _ignoreListFilePath; }
        }

        public static string LegacyFlagFile
        {
            get { return _legacyFlagFile; }
        }
    }
}
