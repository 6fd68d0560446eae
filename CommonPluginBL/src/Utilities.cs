/*
 * Utilities checks whether the machine has a pen-capable device and starts scheduled tasks.
 * IsSupportPen reads hardware IDs from HardwareIDList.xml under the program data path. It then
 * asks WMI for the PnP devices of one device class and returns true at the first device ID that
 * matches a listed ID, ignoring case. StartVTProcess runs only when the performance monitor
 * setting is on. It then uses schtasks.exe to enable and start tasks, first the fixed VTSvc and
 * VTUsr tasks and then every task named by the native GetAllTaskName that contains "VKSvc".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using WelbeLio.Logger;
using WelbeLio.App;
using System.Runtime.InteropServices;
using System.Management;
using MiteVel.Utilities.VCUtilities.KnownPath;
using MiteVel.Utilities.VCUtilities;
using MiteVel.Utilities.KeyUtilities;

namespace CommonPluginBL
{
    public class Utilities
    {
        /// <summary>
        /// The returned pointer is read as a Unicode string in StartVTProcess and split on commas
        /// into task names.
        /// </summary>
        [DllImport("TaskScheduler.dll")]
        private extern static IntPtr GetAllTaskName();

        public static bool IsSupportPen()
        {
            bool result = false;

            try
            {
                string FileSDTNT = string.Empty;
                StringBuilder IniBuilder = new StringBuilder(VCPathManager.VCProgramDataPath);
                IniBuilder.Append("\\HardwareIDList.xml");
                FileSDTNT = IniBuilder.ToString();
                XMLWrapper vcHardIDList = new XMLWrapper();
                vcHardIDList.LoadXmlFile(FileSDTNT);
                List<string> hardIDList = new List<string>();
                if (vcHardIDList != null)
                {
                    // Each child's Content becomes one ID; when the file has no children the list
                    // stays empty, no device can match and the result stays false.
                    for (int i = 0; i < vcHardIDList.NumChildren; i++)
                    {
                        hardIDList.Add(vcHardIDList.GetChild(i).Content);
                    }
                }

                string strQuery = "SELECT * FROM Win32_PnPEntity WHERE ClassGuid='{745a17a0-74d3-11d0-b6fe-00a0c90f57da}'";

                ManagementObjectSearcher objMS = new ManagementObjectSearcher(strQuery);
                ManagementObjectCollection objMSCollection = objMS.Get();

                if (objMSCollection != null)
                {
                    foreach (ManagementObject mo in objMSCollection)
                    {
                        // Devices whose HardwareID property is not a string array are skipped.
                        string[] hardwareIDArray = mo["HardwareID"] as string[];

                        if (hardwareIDArray != null)
                        {
                            foreach (string hardwareID in hardwareIDArray)
                            {
                                // Both sides are lower-cased with the invariant culture, so "ABC"
                                // in the file matches "abc" from WMI.
                                if ((hardwareID != null) && hardIDList.Where(p => p.ToLowerInvariant().Equals(hardwareID.ToLowerInvariant())).Any())
                                {
                                    result = true;
                                    break;
                                }
                            }
                            // The inner break leaves only the ID loop; this one also ends the
                            // device loop at the first match.
                            if (result)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception exp)
            {
                // A failure while loading the XML or querying WMI is logged at Debug level, and
                // the method returns false.
                ILogger logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Failed to judge whether VCD is support pen: " + exp.Message, Category.Debug, Priority.Normal);
            }

            return result;
        }

        public static void StartVTProcess()
        {
            // When this setting is false the method does nothing.
            bool enableStartTask = VCCommonFunc.Instance.GetPerformanceMnitorSettings();
            if (enableStartTask)
            {
                
                // The empty catch below ends the method quietly on any exception, so the steps
                // after a failed call are skipped and nothing is logged.
                try
                {
                    //启动VTUsr.exe
                    KnownPathManager knownManager = new KnownPathManager();
                    string taskPath = knownManager.GetKnownPath(KnownPathManager.PathEnum.System32) + "\\schtasks.exe";
                    string param = string.Empty;
                    // The task path is quoted because it contains spaces, and {0} receives the
                    // task name.
                    string commandFormatEnable = taskPath + " /change /TN \"Sony Corporation\\VAIO Care\\{0}\" /enable";
                    string commandFormatRun = taskPath + " /run /TN \"Sony Corporation\\VAIO Care\\{0}\"";
 
                    if (!VCCommonFunc.Instance.IsProcessRunning("VTSvc"))
                    {
                        // Each task is enabled and then started, in two separate schtasks calls.
                        param = string.Format(commandFormatEnable, "VTSvc");
                        VCCommonFunc.Instance.LaunchProgram(taskPath, param, string.Empty, true);
                        param = string.Format(commandFormatRun, "VTSvc");
                        VCCommonFunc.Instance.LaunchProgram(taskPath, param, string.Empty, true);
                    }

                    // This check runs on its own, so VTUsr is started even when VTSvc was already
                    // running.
                    if (!VCCommonFunc.Instance.IsProcessRunning("VTUsr"))
                    {
                        param = string.Format(commandFormatEnable, "VTUsr");
                        VCCommonFunc.Instance.LaunchProgram(taskPath, param, string.Empty, true);
                        param = string.Format(commandFormatRun, "VTUsr");
                        VCCommonFunc.Instance.LaunchProgram(taskPath, param, string.Empty, true);
                    }

                    System.IntPtr intPtrTaskName = GetAllTaskName();
                    string strTaskName = Marshal.PtrToStringUni(intPtrTaskName);
                    if (!String.IsNullOrEmpty(strTaskName))
                    {
                        string[] strTaskNameArr = strTaskName.Split(new char[] { ',' });
                        foreach (string task in strTaskNameArr)
                        {
                            // Empty names and names containing a double quote are skipped, since
                            // the name goes inside the quoted /TN argument. For example,
                            // "A,VKSvc1,,B" gives one enable call, for VKSvc1. These tasks are
                            // only enabled, not run.
                            if (!String.IsNullOrEmpty(task) && task.Contains("VKSvc") && task.IndexOf('"') < 0)
                            {
                                param = string.Format(commandFormatEnable, task);
                                VCCommonFunc.Instance.LaunchProgram(taskPath, param, string.Empty, true);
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
}
