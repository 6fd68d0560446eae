/*
 * Checks an update server for a newer content package of one category, downloads it, unpacks it
 * into a staging folder and copies it over the program data folder. GetAvailableInformation must
 * run first, because it sets the category, server address, package name and version that
 * ExecuteUpdate, ExtractFile and CopyFile then read. As a shared MEF part, one instance and these
 * fields serve every importer. The new version is written to the registry only after the copy
 * finishes without an exception. Failures come back as false or are swallowed, never thrown.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.IO.Compression;
using System.Xml.Linq;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.APIs;

namespace HttpUpdateBL
{
    /// <summary>
    /// Updates a content package from the update server named in Contacts.xml. The server holds
    /// &lt;category&gt;.xml, as &lt;Update Version="n" File="name.zip" /&gt;; a version above the one
    /// recorded in the registry is downloaded, unpacked into a staging folder and copied over the
    /// program data folder, and its version is recorded.
    /// </summary>
    [Export(typeof(IHttpUpdate))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HttpUpdate : IHttpUpdate
    {
        /// <summary>
        /// Does both downloads, the info file and the package; a nonzero result from
        /// DownLoadXmlFile is treated as failure.
        /// </summary>
        private readonly MiteVelMechanism _mechanism = new MiteVelMechanism();
        private PatchCategory _category;
        private string _server = string.Empty;
        private string _packageFile = string.Empty;
        private int _version;

        private static string UpdateFolder
        {
            get { return Path.Combine(VCPathManager.VCProgramDataPath, "Update"); }
        }

        /// <summary>
        /// Per-category folder under Update, named after the category; ExtractFile deletes and
        /// recreates it on every run.
        /// </summary>
        private string StagingFolder
        {
            get { return Path.Combine(UpdateFolder, _category.ToString()); }
        }

        private string PackagePath
        {
            get { return Path.Combine(UpdateFolder, _category + ".zip"); }
        }

        private string VersionKey
        {
            get { return _category + "Version"; }
        }

        public bool GetAvailableInformation(PatchCategory category)
        {
            _category = category;
            // TrimEnd drops a trailing slash so that joining with "/" does not give a doubled
            // slash.
            _server = VCCommonFunc.Instance.GetUpdateServerUrl().TrimEnd('/');
            if (string.IsNullOrEmpty(_server))
                return false;

            try
            {
                Directory.CreateDirectory(UpdateFolder);
                string infoFile = Path.Combine(UpdateFolder, category + ".xml");
                if (_mechanism.DownLoadXmlFile(_server + "/" + category + ".xml", infoFile) != 0)
                    return false;

                XElement info = XElement.Load(infoFile);
                // A missing Version attribute reads as 0, which with nothing recorded in the
                // registry is not newer, so no update is offered.
                _version = (int?)info.Attribute("Version") ?? 0;
                _packageFile = (string)info.Attribute("File");

                int current;
                // TryParse leaves current at 0 when the registry value is absent or not a number.
                // Example: recorded "3" with server Version 4 gives true; Version 3 gives false.
                int.TryParse(VCCommonFunc.GetRegistryValue(VersionKey), out current);
                return !string.IsNullOrEmpty(_packageFile) && _version > current;
            }
            catch
            {
                return false;
            }
        }

        public void ExecuteUpdate()
        {
            // Nothing to fetch until GetAvailableInformation has found a package name.
            if (string.IsNullOrEmpty(_packageFile))
                return;
            // The package is saved as <category>.zip whatever the server calls it; the download
            // result is not checked here, so ExtractFile's result shows whether it arrived.
            _mechanism.DownLoadXmlFile(_server + "/" + _packageFile, PackagePath);
        }

        public bool ExtractFile()
        {
            try
            {
                // Any earlier staging folder is removed first, because ExtractToDirectory throws
                // when a file it would write already exists.
                if (Directory.Exists(StagingFolder))
                    Directory.Delete(StagingFolder, true);
                ZipFile.ExtractToDirectory(PackagePath, StagingFolder);
                return true;
            }
            catch
            {
                return false;
            }
        }

        public void CopyFile()
        {
            try
            {
                // If any copy throws, the version write and cleanup are skipped, so the old
                // version stays recorded and the staging files remain.
                CopyTree(StagingFolder, VCPathManager.VCProgramDataPath);
                VCCommonFunc.SetRegistryValue(VersionKey, _version.ToString());
                Directory.Delete(StagingFolder, true);
                File.Delete(PackagePath);
            }
            catch
            {
            }
        }

        private static void CopyTree(string source, string target)
        {
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Cuts the source prefix and its separator to get the relative path: source
                // C:\U\Cat and file C:\U\Cat\a\b.txt give a\b.txt under the target.
                string destination = Path.Combine(target, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));
                // Existing files are overwritten; target files the package lacks are left in
                // place.
                File.Copy(file, destination, true);
            }
        }
    }
}
