using System;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using Microsoft.Win32;
using MiteVel.Utilities.KeyUtilities;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.HighPrivilegeCommonFunc;

namespace CommonPluginBL.WCF
{
    /// <summary>
    /// The privileged functions, served by MiteVel.exe to the other processes.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerCall)]
    public class HighPrivilegeCommonFunc : IHighPrivilegeCommonFunc
    {
        private const string METRICS_SUB_KEY = @"Software\Sony\Metrics";
        private const string CHECKP1_NAME = "CheckRecoveryPartition.exe";

        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait)
        {
            return VCCommonFunc.Instance.LaunchProgram(launcher, commandLine, workingDirectory, wait);
        }

        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait, int callerProcessId)
        {
            return VCCommonFunc.Instance.LaunchProgram(launcher, commandLine, workingDirectory, wait);
        }

        public bool LaunchProgramWithLowerPrivilege(string program, string arguments, string workingDirectory, bool wait)
        {
            return VCCommonFunc.Instance.LaunchProgram(program, arguments, workingDirectory, wait);
        }

        public bool IsBatteryExist()
        {
            return new BatteryManage().IsBatteryExist();
        }

        public object BatteryModule(string method)
        {
            return new BatteryManage().BatteryModule(method);
        }

        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            return new BatteryStatusFunction().GetBatteryHealth();
        }

        public int CheckWin7RecoveryPartition()
        {
            return VCCommonFunc.GetProcessExitCode(CHECKP1_NAME, string.Empty, VCPathManager.VCProgramFilesPath, true);
        }

        public bool GetModelName(ref string modelName)
        {
            return SystemInformationWrapper.Instance.GetModelName(ref modelName);
        }

        public bool GetOSCaption(ref string osCaption)
        {
            SystemInformationWrapper.GetOSCaption(ref osCaption);
            return !string.IsNullOrEmpty(osCaption);
        }

        public bool GetSerialNumber(ref string serialNumber)
        {
            return SystemInformationWrapper.GetSerialNumber(ref serialNumber);
        }

        public bool GetServiceTag(ref string serviceTag)
        {
            return SystemInformationWrapper.GetServiceTag(ref serviceTag);
        }

        public bool SetRegistryValue(string name, string value)
        {
            return VCCommonFunc.SetRegistryValue(name, value);
        }

        public bool SetMetricsRegistryValue(string name, ref string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                value = Guid.NewGuid().ToString();
            }

            try
            {
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(METRICS_SUB_KEY))
                {
                    key.SetValue(name, value);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool DeleteFile(string path)
        {
            try
            {
                File.Delete(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void StartVTProcess()
        {
            Utilities.StartVTProcess();
        }

        public bool GetProcessorInfo(ref string processor, ref string clockFrequency)
        {
            SystemInformationWrapper.GetProcessorInfo(ref processor, ref clockFrequency);
            return !string.IsNullOrEmpty(processor);
        }

        public bool GetSystemMemory(ref string systemMemory)
        {
            SystemInformationWrapper.GetSystemMemory(ref systemMemory);
            return !string.IsNullOrEmpty(systemMemory);
        }

        public bool GetCachMemory(ref string cacheMemory)
        {
            SystemInformationWrapper.GetCachMemory(ref cacheMemory);
            return !string.IsNullOrEmpty(cacheMemory);
        }

        public bool GetComputerSystemInfo(ref string manufacturer, ref string modelName)
        {
            SystemInformationWrapper.GetComputerSystemInfo(ref manufacturer, ref modelName);
            return !string.IsNullOrEmpty(manufacturer);
        }

        public bool GetOperatingSystemInfo(ref string osVersion, ref string systemType)
        {
            SystemInformationWrapper.GetOperatingSystemInfo(ref osVersion, ref systemType);
            return !string.IsNullOrEmpty(osVersion);
        }

        public bool GetMeVerInfo(ref string meVersion)
        {
            SystemInformationWrapper.GetMeVerInfo(ref meVersion);
            return !string.IsNullOrEmpty(meVersion);
        }

        public bool GetBIOSInfo(ref string serialNumber, ref string biosVersion)
        {
            SystemInformationWrapper.GetBIOSInfo(ref serialNumber, ref biosVersion);
            return !string.IsNullOrEmpty(serialNumber);
        }

        public bool ExecuteWinSchtasksExe(string arguments)
        {
            string schtasks = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "schtasks.exe");
            return VCCommonFunc.Instance.LaunchProgram(schtasks, arguments, string.Empty, true);
        }
    }
}
