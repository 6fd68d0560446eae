using System.Collections.Generic;
using System.ServiceModel;

namespace WelbeLio.HighPrivilegeCommonFunc
{
    /// <summary>
    /// Functions that need the rights of the service process. Plug-ins get the proxy from the
    /// container; the service process hosts the implementation under this contract.
    /// </summary>
    [ServiceContract]
    public interface IHighPrivilegeCommonFunc
    {
        /// <summary>
        /// Runs the launcher with the command line in the console user's session.
        /// </summary>
        [OperationContract(Name = "CreateProcessInConsoleSession")]
        bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait);

        /// <summary>
        /// As above; callerProcessId names the process the new one is started for.
        /// </summary>
        [OperationContract(Name = "CreateProcessInConsoleSessionForCaller")]
        bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait, int callerProcessId);

        [OperationContract]
        bool LaunchProgramWithLowerPrivilege(string program, string arguments, string workingDirectory, bool wait);

        [OperationContract]
        bool IsBatteryExist();

        [OperationContract]
        object BatteryModule(string method);

        [OperationContract]
        Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth();

        [OperationContract]
        int CheckWin7RecoveryPartition();

        [OperationContract]
        bool GetModelName(ref string modelName);

        [OperationContract]
        bool GetOSCaption(ref string osCaption);

        [OperationContract]
        bool GetSerialNumber(ref string serialNumber);

        [OperationContract]
        bool GetServiceTag(ref string serviceTag);

        [OperationContract]
        bool SetRegistryValue(string name, string value);

        [OperationContract]
        bool SetMetricsRegistryValue(string name, ref string value);

        [OperationContract]
        bool DeleteFile(string path);

        [OperationContract]
        void StartVTProcess();

        [OperationContract]
        bool GetProcessorInfo(ref string processor, ref string clockFrequency);

        [OperationContract]
        bool GetSystemMemory(ref string systemMemory);

        [OperationContract]
        bool GetCachMemory(ref string cacheMemory);

        [OperationContract]
        bool GetComputerSystemInfo(ref string manufacturer, ref string modelName);

        [OperationContract]
        bool GetOperatingSystemInfo(ref string osVersion, ref string systemType);

        [OperationContract]
        bool GetMeVerInfo(ref string meVersion);

        [OperationContract]
        bool GetBIOSInfo(ref string serialNumber, ref string biosVersion);

        [OperationContract]
        bool ExecuteWinSchtasksExe(string arguments);
    }
}
