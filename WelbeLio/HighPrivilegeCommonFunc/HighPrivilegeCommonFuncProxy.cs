/*
 * Implements the privileged-function contract on the client side by routing every operation
 * through Call. Call builds a named-pipe channel factory to the service's endpoint, invokes one
 * operation and closes the factory, so no channel outlives a call. Methods with ref parameters
 * copy them into locals around the call and copy the results back, because a lambda cannot capture
 * a ref parameter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ServiceModel;
using WelbeLio.WcfHelper;

namespace WelbeLio.HighPrivilegeCommonFunc
{
    /// <summary>
    /// The plug-ins' handle on the privileged functions: each call goes over the pipe to the
    /// implementation hosted by the service process.
    /// </summary>
    [Export(typeof(IHighPrivilegeCommonFunc))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class HighPrivilegeCommonFuncProxy : IHighPrivilegeCommonFunc
    {
        /// <summary>
        /// The address the service's host opens (AbstractWcfHost over this contract).
        /// </summary>
        public static EndpointAddress EndpointAddress()
        {
            return AbstractWcfHost<HighPrivilegeCommonFuncProxy, IHighPrivilegeCommonFunc>.EndpointAddress();
        }

        /// <summary>
        /// Errors from creating or using the channel, including faults returned by the service,
        /// abort the factory and are rethrown unchanged; there is no retry or fallback value.
        /// Closing the factory also closes the channel it created.
        /// </summary>
        private static T Call<T>(Func<IHighPrivilegeCommonFunc, T> call)
        {
            // A new factory per call means each operation opens its own pipe connection.
            var factory = new ChannelFactory<IHighPrivilegeCommonFunc>(WcfBindings.NamedPipe(), EndpointAddress());
            try
            {
                T result = call(factory.CreateChannel());
                factory.Close();
                return result;
            }
            catch
            {
                factory.Abort();
                throw;
            }
        }

        /// <summary>
        /// This overload and the next differ only in passing callerProcessId on to the service.
        /// </summary>
        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait)
        {
            return Call(f => f.CreateProcessInConsoleSession(launcher, commandLine, workingDirectory, wait));
        }

        public bool CreateProcessInConsoleSession(string launcher, string commandLine, string workingDirectory, bool wait, int callerProcessId)
        {
            return Call(f => f.CreateProcessInConsoleSession(launcher, commandLine, workingDirectory, wait, callerProcessId));
        }

        public bool LaunchProgramWithLowerPrivilege(string program, string arguments, string workingDirectory, bool wait)
        {
            return Call(f => f.LaunchProgramWithLowerPrivilege(program, arguments, workingDirectory, wait));
        }

        public bool IsBatteryExist()
        {
            return Call(f => f.IsBatteryExist());
        }

        public object BatteryModule(string method)
        {
            return Call(f => f.BatteryModule(method));
        }

        public Dictionary<BatteryType, BatterHealthStatusEnum> GetBatteryHealth()
        {
            return Call(f => f.GetBatteryHealth());
        }

        public int CheckWin7RecoveryPartition()
        {
            return Call(f => f.CheckWin7RecoveryPartition());
        }

        /// <summary>
        /// The caller's value goes in through a local and the service's reply is written back only
        /// after the call returns. An exception leaves modelName unchanged. The Get methods below
        /// follow the same pattern.
        /// </summary>
        public bool GetModelName(ref string modelName)
        {
            string value = modelName;
            bool result = Call(f => f.GetModelName(ref value));
            modelName = value;
            return result;
        }

        public bool GetOSCaption(ref string osCaption)
        {
            string value = osCaption;
            bool result = Call(f => f.GetOSCaption(ref value));
            osCaption = value;
            return result;
        }

        public bool GetSerialNumber(ref string serialNumber)
        {
            string value = serialNumber;
            bool result = Call(f => f.GetSerialNumber(ref value));
            serialNumber = value;
            return result;
        }

        public bool GetServiceTag(ref string serviceTag)
        {
            string value = serviceTag;
            bool result = Call(f => f.GetServiceTag(ref value));
            serviceTag = value;
            return result;
        }

        public bool SetRegistryValue(string name, string value)
        {
            return Call(f => f.SetRegistryValue(name, value));
        }

        /// <summary>
        /// Unlike SetRegistryValue, the value is a ref parameter, so whatever the service returns
        /// in it replaces the caller's string.
        /// </summary>
        public bool SetMetricsRegistryValue(string name, ref string value)
        {
            string v = value;
            bool result = Call(f => f.SetMetricsRegistryValue(name, ref v));
            value = v;
            return result;
        }

        public bool DeleteFile(string path)
        {
            return Call(f => f.DeleteFile(path));
        }

        /// <summary>
        /// Call needs a result type, so the void operation is wrapped to return true, and that
        /// result is discarded.
        /// </summary>
        public void StartVTProcess()
        {
            Call(f => { f.StartVTProcess(); return true; });
        }

        /// <summary>
        /// Both strings are copied back together after one round trip. If the call throws, neither
        /// string changes.
        /// </summary>
        public bool GetProcessorInfo(ref string processor, ref string clockFrequency)
        {
            string v1 = processor;
            string v2 = clockFrequency;
            bool result = Call(f => f.GetProcessorInfo(ref v1, ref v2));
            processor = v1;
            clockFrequency = v2;
            return result;
        }

        public bool GetSystemMemory(ref string value)
        {
            string v = value;
            bool result = Call(f => f.GetSystemMemory(ref v));
            value = v;
            return result;
        }

        public bool GetCachMemory(ref string value)
        {
            string v = value;
            bool result = Call(f => f.GetCachMemory(ref v));
            value = v;
            return result;
        }

        public bool GetComputerSystemInfo(ref string manufacturer, ref string modelName)
        {
            string v1 = manufacturer;
            string v2 = modelName;
            bool result = Call(f => f.GetComputerSystemInfo(ref v1, ref v2));
            manufacturer = v1;
            modelName = v2;
            return result;
        }

        public bool GetOperatingSystemInfo(ref string osVersion, ref string systemType)
        {
            string v1 = osVersion;
            string v2 = systemType;
            bool result = Call(f => f.GetOperatingSystemInfo(ref v1, ref v2));
            osVersion = v1;
            systemType = v2;
            return result;
        }

        public bool GetMeVerInfo(ref string value)
        {
            string v = value;
            bool result = Call(f => f.GetMeVerInfo(ref v));
            value = v;
            return result;
        }

        public bool GetBIOSInfo(ref string serialNumber, ref string biosVersion)
        {
            string v1 = serialNumber;
            string v2 = biosVersion;
            bool result = Call(f => f.GetBIOSInfo(ref v1, ref v2));
            serialNumber = v1;
            biosVersion = v2;
            return result;
        }

        /// <summary>
        /// The argument string is passed to the service exactly as given; any failure arrives
        /// either as false or as the exception rethrown by Call.
        /// </summary>
        public bool ExecuteWinSchtasksExe(string arguments)
        {
            return Call(f => f.ExecuteWinSchtasksExe(arguments));
        }
    }
}
