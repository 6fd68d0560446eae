/*
 * Builds the eleven status checks and the measurements behind them. Each check's Run is a lambda,
 * so nothing is measured when the list is created. OCCCheck.Evaluate runs it later and turns any
 * exception, such as a missing WMI namespace or a vanished file, into CheckResult.None. The
 * measurements read the system drive's free space, the size of the cleaner folders, registry
 * values, network availability and Security Center product counts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Management;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// The checks of the three groups, each measured on this machine.
    /// </summary>
    public static class OCCChecks
    {
        /// <summary>
        /// Below this share of free space the system drive needs attention.
        /// </summary>
        public const double MinFreeSpaceRatio = 0.15;

        /// <summary>
        /// Above this many bytes of cleanable files the disk cleaner is offered (the default).
        /// </summary>
        public const long MaxCleanableBytes = 100L * 1024 * 1024;

        /// <summary>
        /// cleanerFolders is called on every Run, so the size reflects the folders at check time.
        /// clean becomes the disk cleaner's Fix, the only check that has one. The comparison is a
        /// strict greater-than, so exactly 104857600 bytes against the default MaxCleanableBytes
        /// gives Good.
        /// </summary>
        public static List<OCCCheck> Create(Func<IEnumerable<string>> cleanerFolders, Func<bool> clean, long maxCleanableBytes)
        {
            // SortIndex runs 1–5 for Performance, 11–13 for SystemSettings and 21–23 for Security.
            // The three optimizer checks always report Information and link to PremiumTools. Each
            // registry check passes only on one exact value (EnableLUA 1, AUOptions 4,
            // EnableFirewall 1). The disk check uses the temp path's root when SystemDirectory is
            // empty.
            return new List<OCCCheck>
            {
                new OCCCheck { Category = FixType.Performance, TaskId = "HDDUsage", TaskName = "Hard disk usage", HelpTopic = "HDDUsage", SortIndex = 1,
                    Run = () => CheckFreeSpace(Path.GetPathRoot(Environment.SystemDirectory.Length > 0 ? Environment.SystemDirectory : Path.GetTempPath())) },
                new OCCCheck { Category = FixType.Performance, TaskId = "DiskCleaner", TaskName = "Disk cleaner", HelpTopic = "DiskCleaner", SortIndex = 2,
                    Run = () => CleanableBytes(cleanerFolders()) > maxCleanableBytes ? CheckResult.ActionNeeded : CheckResult.Good, Fix = clean },
                new OCCCheck { Category = FixType.Performance, TaskId = "MemoryCompactor", TaskName = "Memory optimizer", HelpTopic = "MemoryCompactor", Link = "PremiumTools", LinkParam = "16", SortIndex = 3,
                    Run = () => CheckResult.Information },
                new OCCCheck { Category = FixType.Performance, TaskId = "ProgramAccelerator", TaskName = "Program optimizer", HelpTopic = "ProgramAccelerator", Link = "PremiumTools", LinkParam = "32", SortIndex = 4,
                    Run = () => CheckResult.Information },
                new OCCCheck { Category = FixType.Performance, TaskId = "NetworkOptimizer", TaskName = "Network optimizer", HelpTopic = "NetworkOptimizer", Link = "PremiumTools", LinkParam = "64", SortIndex = 5,
                    Run = () => CheckResult.Information },
                new OCCCheck { Category = FixType.SystemSettings, TaskId = "UserAccountControlsettings", TaskName = "User Account Control settings", HelpTopic = "UserAccountControlsettings",
                    Link = "UserAccountControlSettings.exe", LinkParam = string.Empty, SortIndex = 11,
                    Run = () => RegistryDword(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System", "EnableLUA") == 1 ? CheckResult.Good : CheckResult.ActionNeeded },
                new OCCCheck { Category = FixType.SystemSettings, TaskId = "WindowsAutomaticUpdatesettings", TaskName = "Windows automatic update settings", HelpTopic = "WindowsAutomaticUpdatesettings",
                    Link = "control.exe", LinkParam = "/name Microsoft.WindowsUpdate", SortIndex = 12,
                    Run = () => RegistryDword(@"SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate\Auto Update", "AUOptions") == 4 ? CheckResult.Good : CheckResult.ActionNeeded },
                new OCCCheck { Category = FixType.SystemSettings, TaskId = "InternetConnectivity", TaskName = "Internet connectivity", HelpTopic = "InternetConnectivity",
                    Link = "control.exe", LinkParam = "ncpa.cpl", SortIndex = 13,
                    Run = () => NetworkInterface.GetIsNetworkAvailable() ? CheckResult.Good : CheckResult.ActionNeeded },
                new OCCCheck { Category = FixType.Security, TaskId = "Firewall", TaskName = "Firewall", HelpTopic = "Firewall",
                    Link = "control.exe", LinkParam = "firewall.cpl", SortIndex = 21,
                    Run = () => RegistryDword(@"SYSTEM\CurrentControlSet\Services\SharedAccess\Parameters\FirewallPolicy\StandardProfile", "EnableFirewall") == 1 ? CheckResult.Good : CheckResult.ActionNeeded },
                new OCCCheck { Category = FixType.Security, TaskId = "Antivirus", TaskName = "Antivirus", HelpTopic = "Antivirus",
                    Link = "control.exe", LinkParam = "/name Microsoft.ActionCenter", SortIndex = 22,
                    Run = () => SecurityCenterProducts("AntiVirusProduct") > 0 ? CheckResult.Good : CheckResult.ActionNeeded },
                new OCCCheck { Category = FixType.Security, TaskId = "Antispyware", TaskName = "Antispyware", HelpTopic = "Antispyware",
                    Link = "control.exe", LinkParam = "/name Microsoft.ActionCenter", SortIndex = 23,
                    Run = () => SecurityCenterProducts("AntiSpywareProduct") > 0 ? CheckResult.Good : CheckResult.ActionNeeded },
            };
        }

        public static CheckResult CheckFreeSpace(string root)
        {
            DriveInfo drive = new DriveInfo(root);
            // The cast makes this a floating-point division; long division would give 0 and always
            // ActionNeeded. Example: 20 GB free of 200 GB is 0.10, below 0.15, so ActionNeeded; 40
            // GB free is 0.20, so Good.
            return (double)drive.AvailableFreeSpace / drive.TotalSize < MinFreeSpaceRatio ? CheckResult.ActionNeeded : CheckResult.Good;
        }

        public static long CleanableBytes(IEnumerable<string> folders)
        {
            long total = 0;
            foreach (string folder in folders)
            {
                // A missing folder adds nothing instead of throwing.
                if (!Directory.Exists(folder))
                    continue;
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    // A file deleted between listing and reading its Length throws, and Evaluate
                    // turns that into None.
                    total += new FileInfo(file).Length;
                }
            }
            return total;
        }

        public static int RegistryDword(string subKey, string name)
        {
            // The key is opened read-only. OpenSubKey returns null for a missing key, which is
            // handled below, and the using block disposes a non-null key.
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(subKey, false))
            {
                object value = key == null ? null : key.GetValue(name);
                // A DWORD value comes back as an int. A missing key or name, or any other value
                // type, gives -1, which no check treats as Good.
                return value is int ? (int)value : -1;
            }
        }

        private static int SecurityCenterProducts(string productClass)
        {
            // Queries the root\SecurityCenter2 WMI namespace for every instance of the given class
            // name, placed into the query text as is.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(@"root\SecurityCenter2", "SELECT * FROM " + productClass))
            {
                // The count is the number of products registered; zero gives ActionNeeded in the
                // calling check.
                return searcher.Get().Count;
            }
        }
    }
}
