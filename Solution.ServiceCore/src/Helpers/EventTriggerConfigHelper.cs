/*
 * Path cache for event-trigger data kept in a metrics subfolder of the common application data
 * tree. It mirrors ConfigHelper's lazy create-and-cache pattern. DeleteUnsignedFile removes the
 * knowledge-store version file, its cab package and the scripts folder.
 */
using System.IO;

namespace Solution.ServiceCore.Helpers
{
    public class EventTriggerConfigHelper
    {
        private static string _dataFolder;
        private static string _inferenceFolder;
        private static string _knowledgeStoreFolder;
        private static string _scriptsFolder;
        private static string _cabFile;
        private static string _versionFile;

        public static string DataFolder
        {
            get
            {
                // The parent folder is ensured first, then the metrics subfolder beneath it
                // becomes the cached data folder.
                if (string.IsNullOrEmpty(_dataFolder))
                {
                    string dataFolder = Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        @"Sony Corporation\VAIO Care");
                    EnforceDirectory(dataFolder);
                    _dataFolder = Path.Combine(
                        System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData),
                        @"Sony Corporation\VAIO Care\MiteVelMetrics");
                    EnforceDirectory(_dataFolder);
                }
                return _dataFolder;
            }
        }

        // Put cab file(s) in root of taskset folder
        public static string InferencesFolder
        {
            get
            {
                if (_inferenceFolder == null)
                {
                    _inferenceFolder = DataFolder;
                    EnforceDirectory(_inferenceFolder);
                }
                return _inferenceFolder;
            }
        }

        public static string KnowledgeStoreFolder
        {
            get
            {
                if (_knowledgeStoreFolder == null)
                {
                    _knowledgeStoreFolder = Path.Combine(DataFolder, "KnowledgeStore");
                    EnforceDirectory(_knowledgeStoreFolder);
                }
                return _knowledgeStoreFolder;
            }
        }

        public static string ScriptsFolder
        {
            get
            {
                if (_scriptsFolder == null)
                {
                    _scriptsFolder = Path.Combine(DataFolder, "Scripts");
                    EnforceDirectory(_scriptsFolder);
                }
                return _scriptsFolder;
            }
        }

        public static string CabFile
        {
            get
            {
                // A file path inside KnowledgeStore. Reading it creates the KnowledgeStore folder
                // but not the file.
                if (_cabFile == null)
                {
                    _cabFile = Path.Combine(KnowledgeStoreFolder, "KnowledgeStore.cab");
                }
                return _cabFile;
            }
        }

        public static string VersionFile
        {
            get
            {
                if (_versionFile == null)
                {
                    _versionFile = Path.Combine(KnowledgeStoreFolder, "Version.txt");
                }
                return _versionFile;
            }
        }

        /// <summary>
        /// Each delete logs its own failure, so later steps still run. Reading ScriptsFolder
        /// creates the folder if needed just before it is deleted. The path stays cached, so later
        /// reads return it without recreating the directory.
        /// </summary>
        public static void DeleteUnsignedFile()
        {
            BaseFileHelper.DeleteFile(VersionFile);
            BaseFileHelper.DeleteFile(CabFile);
            BaseFileHelper.DeleteDorectory(ScriptsFolder, true);
        }

        private static void EnforceDirectory(string folder)
        {
            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }
        }
    }
}
