/*
 * Sets up plug-in tests by composing one plug-in assembly with the framework assembly in a MEF
 * container. Any framework part that exports the IHighPrivilegeCommonFunc contract is filtered
 * out, and the recorder Agent and Browser are exported in their place. The constructor then points
 * AppCore's statics at itself and runs the plug-in's IModuleInit parts. Those statics are shared
 * by every test, so test parallelization is turned off for the assembly. MonoPaths places files
 * that code names with backslash paths when running on a '/'-separator runtime.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Threading;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.HighPrivilegeCommonFunc;
using WelbeLio.Plugins;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SupportModules.Tests
{
    /// <summary>
    /// Composes one plug-in assembly with the framework the way the host does, with the
    /// privileged agent and the browser (both Windows-side) replaced by recorders.
    /// </summary>
    internal class Host : ContainerService
    {
        /// <summary>
        /// Exported into the container below, so a test holds the same instance the plug-in
        /// receives.
        /// </summary>
        public readonly Agent Agent = new Agent();
        /// <summary>
        /// Tests read Browser.Launched to see which URLs the plug-in opened.
        /// </summary>
        public readonly Browser Browser = new Browser();

        /// <summary>
        /// The filter keeps the framework's own IHighPrivilegeCommonFunc export out of the catalog.
        /// Otherwise an import of a single instance would see two exports, that one and the Agent,
        /// and fail to compose.
        /// </summary>
        public Host(Type pluginType, VCHostProcess hostProcess)
            : base(new CompositionContainer(new AggregateCatalog(new AssemblyCatalog(pluginType.Assembly),
                new FilteredCatalog(new AssemblyCatalog(typeof(AppCore).Assembly),
                    part => !part.ExportDefinitions.Any(e => e.ContractName == typeof(IHighPrivilegeCommonFunc).FullName)))))
        {
            // ComposeExportedValue adds the recorders straight to the container, so they need no
            // catalog part.
            Container.ComposeExportedValue<IHighPrivilegeCommonFunc>(Agent);
            Container.ComposeExportedValue<ILaunchBrowser>(Browser);
            // These are set before the loop below, so they are already in place when any module
            // initializer runs.
            AppCore.ApplicationService = this;
            AppCore.HostProcess = hostProcess;
            // The dispatcher of the thread that builds the Host serves as the UI dispatcher;
            // CurrentDispatcher creates one for that thread if none exists.
            AppCore.UIDispatcher = Dispatcher.CurrentDispatcher;
            // GetExportedValues creates every IModuleInit export, but only those from the
            // plug-in's assembly are initialized; the framework's own are skipped.
            foreach (IModuleInit init in Container.GetExportedValues<IModuleInit>().Where(m => m.GetType().Assembly == pluginType.Assembly))
                init.Initialize();
        }
    }

    /// <summary>
    /// The libc calls below run only when the path separator is '/'.
    /// </summary>
    internal static class MonoPaths
    {
        [DllImport("libc")]
        private static extern int creat(string path, int mode);

        [DllImport("libc")]
        private static extern int close(int fd);

        [DllImport("libc")]
        private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);

        [DllImport("libc")]
        private static extern int mkdir(string path, int mode);

        /// <summary>
        /// Writes a file the code names by a path with backslashes. Mono maps such a path when the
        /// file is opened but not in File.Exists, and reads a file of the exact name first, so the
        /// file is given under both names.
        /// </summary>
        public static void WriteFile(string path, string content)
        {
            // For "logs\\x.txt" this gives "logs/x.txt", so the directory "logs" is created and
            // the file is written there.
            string mapped = path.Replace('\\', '/');
            Directory.CreateDirectory(Path.GetDirectoryName(mapped));
            File.WriteAllText(mapped, content);
            // On Windows the mapped file is already the one the code opens, so no second copy is
            // made.
            if (Path.DirectorySeparatorChar != '/')
                return;
            // Creates each parent of the literal path, starting the search at index 1 so a leading
            // '/' never yields an empty name. For "a/b\\c/d" it makes "a" and then "a/b\\c".
            // Failures for existing directories are ignored.
            for (int i = path.IndexOf('/', 1); i > 0; i = path.IndexOf('/', i + 1))
                mkdir(path.Substring(0, i), 493);
            // Creates the file under the exact backslash name, such as "logs\\x.txt" in the
            // current directory, holding the same UTF-8 bytes as the mapped copy.
            int file = creat(path, 420);
            byte[] bytes = Encoding.UTF8.GetBytes(content);
            write(file, bytes, (IntPtr)bytes.Length);
            close(file);
        }
    }

    /// <summary>
    /// Identity queries fill their ref arguments with fixed values and return true. The other
    /// members return false, null or zero, or do nothing.
    /// </summary>
    internal class Agent : IHighPrivilegeCommonFunc
    {
        public bool GetModelName(ref string modelName) { modelName = "AB-12C"; return true; }
        public bool GetSerialNumber(ref string serialNumber) { serialNumber = "S0001"; return true; }
        public bool GetServiceTag(ref string serviceTag) { serviceTag = "TAG1"; return true; }
        public bool GetProcessorInfo(ref string processor, ref string clockFrequency) { processor = "CPU X"; clockFrequency = "2.0GHz"; return true; }
        public bool GetSystemMemory(ref string systemMemory) { systemMemory = "8GB"; return true; }
        public bool GetCachMemory(ref string cacheMemory) { return false; }
        public bool GetComputerSystemInfo(ref string manufacturer, ref string modelName) { manufacturer = "Maker"; modelName = "AB-12C"; return true; }
        public bool GetOperatingSystemInfo(ref string osVersion, ref string systemType) { osVersion = "Windows"; systemType = "x64"; return true; }
        public bool GetMeVerInfo(ref string meVersion) { return false; }
        public bool GetBIOSInfo(ref string serialNumber, ref string biosVersion) { serialNumber = "S0001"; biosVersion = "R1"; return true; }
        /// <summary>
        /// Process, registry, scheduling and file actions are all refused with false and have no
        /// effect.
        /// </summary>
        public bool ExecuteWinSchtasksExe(string arguments) { return false; }
        public bool SetRegistryValue(string name, string value) { return false; }
        public bool CreateProcessInConsoleSession(string applicationPath, string commandLine, string workingDirectory, bool wait) { return false; }
        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait, int callerProcessId) { return false; }
        public bool LaunchProgramWithLowerPrivilege(string program, string arguments, string workingDirectory, bool wait) { return false; }
        public bool IsBatteryExist() { return false; }
        public object BatteryModule(string method) { return null; }
        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth() { return null; }
        public int CheckWin7RecoveryPartition() { return 0; }
        public bool GetOSCaption(ref string osCaption) { return false; }
        public bool SetMetricsRegistryValue(string name, ref string value) { return false; }
        public bool DeleteFile(string path) { return false; }
        public void StartVTProcess() { }
    }

    internal class Browser : ILaunchBrowser
    {
        /// <summary>
        /// URLs are kept in call order, with duplicates included.
        /// </summary>
        public readonly List<string> Launched = new List<string>();
        public IntPtr ParentWindowHandel { get; set; }
        /// <summary>
        /// Returns true whatever the flags and shows nothing.
        /// </summary>
        public bool IsConnectionAllowed(bool showPrompt, bool showError) { return true; }
        public void LaunchBrowser(string url) { Launched.Add(url); }
    }
}
