/*
 * Builds the composition the advanced tools plug-in runs in: plug-in and framework catalogs plus
 * any extra part types, a privileged service, fixed localization and audit answers. The
 * constructor moves the process into a new temporary folder and registers the Host as the
 * application service; Dispose moves back and removes what was made. Because this changes the
 * current directory and static AppCore fields, the assembly turns off parallel test runs. Create
 * writes files under the temporary folder; CreateAtRoot writes at the filesystem root for paths
 * the program builds from a drive folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using AdvancedToolsBL;
using WelbeLio.App;
using WelbeLio.AuditMode;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Localization;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdvancedTools.Tests
{
    /// <summary>
    /// Composes the advanced tools plug-in with the framework as the host does. The privileged
    /// service (another process on Windows) is a small stand-in. The working folder is a fresh
    /// folder: the program's relative data paths land there. Paths the program builds from a
    /// drive folder it does not find start at the root here; files made there are removed again.
    /// </summary>
    internal class Host : IApplicationService, IDisposable
    {
        public readonly CompositionContainer Container;
        /// <summary>
        /// Used when no other privileged service is given; tests set its Health directly.
        /// </summary>
        public readonly PrivilegedService Privileged = new PrivilegedService();
        public readonly Localization Localization;
        public readonly Audit Audit = new Audit();
        public readonly string Folder;
        private readonly string _previousFolder;
        /// <summary>
        /// Root-level folders created by this Host, deleted on Dispose.
        /// </summary>
        private readonly List<string> _rootFolders = new List<string>();

        public Host(params Type[] parts) : this(null, parts)
        {
        }

        public Host(IHighPrivilegeCommonFunc privilegedService, Type[] parts)
        {
            // A new GUID per Host, so tests never share files.
            Folder = Path.Combine(Path.GetTempPath(), "AdvancedTools.Tests." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            // Saved before switching, so Dispose can put the process back.
            _previousFolder = Environment.CurrentDirectory;
            Environment.CurrentDirectory = Folder;
            Localization = new Localization(Path.Combine(Folder, "lang"));

            // Framework parts exporting the privileged contract are filtered out, so the value
            // composed below is the only export; with two, a single import would fail on
            // cardinality.
            string privilegedContract = AttributedModelServices.GetContractName(typeof(IHighPrivilegeCommonFunc));
            var framework = new FilteredCatalog(new AssemblyCatalog(typeof(AppCore).Assembly),
                part => !part.ExportDefinitions.Any(e => e.ContractName == privilegedContract));
            Container = new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(typeof(HDDConfigSettingMgr).Assembly), framework, new TypeCatalog(parts)));
            // A given service, such as a WCF channel, wins over the local one.
            Container.ComposeExportedValue<IHighPrivilegeCommonFunc>(privilegedService ?? Privileged);
            Container.ComposeExportedValue<ILocalizationSupport>(Localization);
            Container.ComposeExportedValue<IAuditMode>(Audit);
            // Code reading AppCore at run time now reaches this container and a new state manager
            // for each Host.
            AppCore.ApplicationService = this;
            AppCore.StateManager = new WelbeLio.StateManager.StateManager();
        }

        /// <summary>
        /// Backslashes become slashes, so a Windows-style relative path works here: "sub\a.xml"
        /// becomes Folder/sub/a.xml. Parent folders are created and an existing file is
        /// overwritten.
        /// </summary>
        public string Create(string relativePath, string content)
        {
            string path = Path.Combine(Folder, relativePath.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// "\Resources\en\Diagnostics.xml" becomes "/Resources/en/Diagnostics.xml" with top folder
        /// "/Resources". The top is recorded only if it did not exist yet, so Dispose deletes just
        /// folders this Host made, each once. An empty path fails on the index.
        /// </summary>
        public string CreateAtRoot(string windowsPath, string content)
        {
            string path = windowsPath.Replace('\\', '/');
            string top = "/" + path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries)[0];
            if (!Directory.Exists(top))
            {
                _rootFolders.Add(top);
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Gives default when nothing exports T; more than one export still throws.
        /// </summary>
        public T GetInstanceOf<T>() { return Container.GetExportedValueOrDefault<T>(); }
        public Lazy<T, TMetadata> GetInstanceOf<T, TMetadata>(string contractName) { return Container.GetExport<T, TMetadata>(contractName); }
        public List<T> GetManyInstancesOf<T>() { return Container.GetExportedValues<T>().ToList(); }

        public void Dispose()
        {
            // Restored first, so nothing runs inside the folder being deleted.
            Environment.CurrentDirectory = _previousFolder;
            Container.Dispose();
            foreach (string folder in _rootFolders)
            {
                Directory.Delete(folder, true);
            }
            // An IOException, such as from a file still held open, leaves the folder behind
            // instead of failing the test.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// The privileged service's side of the contract with a battery whose health is set here.
    /// </summary>
    internal class PrivilegedService : IHighPrivilegeCommonFunc
    {
        /// <summary>
        /// Empty until a test fills it, and then IsBatteryExist answers false.
        /// </summary>
        public Dictionary<BatteryType, BatterHealthStatusEnum> Health = new Dictionary<BatteryType, BatterHealthStatusEnum>();

        /// <summary>
        /// Members other than the battery ones answer false, 0 or nothing, so plug-in code reaching
        /// them sees a failed call.
        /// </summary>
        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait) { return false; }
        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait, int callerProcessId) { return false; }
        public bool LaunchProgramWithLowerPrivilege(string program, string arguments, string workingDirectory, bool wait) { return false; }
        public bool IsBatteryExist() { return Health.Count > 0; }
        /// <summary>
        /// Hands back the method name it was given.
        /// </summary>
        public object BatteryModule(string method) { return method; }
        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth() { return Health; }
        public int CheckWin7RecoveryPartition() { return 0; }
        public bool GetModelName(ref string modelName) { return false; }
        public bool GetOSCaption(ref string osCaption) { return false; }
        public bool GetSerialNumber(ref string serialNumber) { return false; }
        public bool GetServiceTag(ref string serviceTag) { return false; }
        public bool SetRegistryValue(string name, string value) { return false; }
        public bool SetMetricsRegistryValue(string name, ref string value) { return false; }
        public bool DeleteFile(string path) { return false; }
        public void StartVTProcess() { }
        public bool GetProcessorInfo(ref string processor, ref string clockFrequency) { return false; }
        public bool GetSystemMemory(ref string systemMemory) { return false; }
        public bool GetCachMemory(ref string cacheMemory) { return false; }
        public bool GetComputerSystemInfo(ref string manufacturer, ref string modelName) { return false; }
        public bool GetOperatingSystemInfo(ref string osVersion, ref string systemType) { return false; }
        public bool GetMeVerInfo(ref string meVersion) { return false; }
        public bool GetBIOSInfo(ref string serialNumber, ref string biosVersion) { return false; }
        public bool ExecuteWinSchtasksExe(string arguments) { return false; }
    }

    internal class Localization : ILocalizationSupport
    {
        private readonly string _langPath;

        /// <summary>
        /// The lang folder sits under the Host folder and is not created.
        /// </summary>
        public Localization(string langPath) { _langPath = langPath; }

        public string GetCurrentRegion() { return "US"; }
        public string GetCurrentCultureName() { return "en-US"; }
        public string GetLangPath() { return _langPath; }
        public string GetRegionFolder() { return "US"; }
        public string GetRegionName(RegionEnum region) { return region.ToString(); }
    }

    internal class Audit : IAuditMode
    {
        /// <summary>
        /// False by default, so the plug-in sees normal mode.
        /// </summary>
        public bool On;

        public bool IsInAuditMode() { return On; }
    }
}
