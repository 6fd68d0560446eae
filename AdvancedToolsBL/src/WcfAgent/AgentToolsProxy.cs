/*
 * Client and server sides of the tools-agent contract over named pipes. AgentToolInstance starts
 * the agent service on first use and keeps one shared connected proxy. AgentToolsProxy forwards
 * each call across the pipe. AgentTools, hosted by AgentToolsHost, does the work: it reboots to PE
 * through the IRestore service, asks a native library whether a disk is an SSD, and kills the
 * running vhd test process.
 */
using System;
using AdvancedToolsBL.ServiceInterface;
using System.ServiceModel;
using WelbeLio.WcfHelper;
using MiteVel.Utilities.VCUtilities;

namespace AdvancedToolsBL.WcfAgent
{
    public class AgentToolInstance
    {
        static AgentToolsProxy _toolInstance = null;
        static object _toolSyncRoot = new object();
        public static AgentToolsProxy ToolInstance
        {
            get
            {
                // Concurrent first callers wait here instead of each creating and opening its own
                // proxy.
                lock (_toolSyncRoot)
                {
                    if (_toolInstance == null)
                    {
                        bool bRet = VCCommonFunc.Instance.OpenVCAgentServic();
                        // If the agent service does not start, _toolInstance stays null, the
                        // getter returns null, and the next access tries again.
                        if (bRet)
                        {
                            _toolInstance = new AgentToolsProxy();
                            AgentToolsProxy.WaitForWcf(ref _toolInstance);
                        }
                    }
                }

                return _toolInstance;
            }
        }

        /// <summary>
        /// Aborts rather than closes, dropping the channel at once; the next ToolInstance access
        /// starts the service and connects again.
        /// </summary>
        public static void CloseService()
        {
            if (_toolInstance != null)
            {
                _toolInstance.Abort();
                _toolInstance = null;
            }
        }
    }

    public class AgentTools : IToolsAgentServiceContract
    {
        #region IToolsAgentServiceContract Members

        public void RebootToPE()
        {
            AdvancedToolsAPI.IRestore rest = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<AdvancedToolsAPI.IRestore>();
            rest.LaunchBootPEDirectly();
        }

        [System.Runtime.InteropServices.DllImport("SSD_Detect.dll")]
        private static extern bool IsSSD(UInt32 index, ref bool bIsSSD);

        /// <summary>
        /// An exception from the native call, such as the library not loading, is caught and
        /// returned as false, so false covers both a failed call and a thrown one.
        /// </summary>
        public bool IS_SSD(uint index, ref bool bIsSSD)
        {
            bool success = false;
            try
            {
                success = AgentTools.IsSSD(index, ref bIsSSD);
            }
            catch { }

            return success;
        }

        public bool AbortCurrentHWTest()
        {
            bool success = false;

            try
            {
                // GetProcessesByName takes the name without its extension. The loop then checks
                // that the main module is vhd.exe, kills only the first match and waits up to 5000
                // ms for it to exit.
                System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("vhd");
                for (int i = 0; i < processes.Length; i++)
                {
                    System.Diagnostics.Process process = processes[i];
                    if (process.MainModule.ModuleName.Equals("vhd.exe"))
                    {
                        process.Kill();
                        process.WaitForExit(5000);
                        success = true;
                        break;
                    }
                }
            }
            catch
            {
                // An exception from reading MainModule, killing or waiting makes the method return
                // false.
                success = false;
            }

            return success;
        }
        #endregion
    }

    public class AgentToolsProxy : ClientBase<IToolsAgentServiceContract>, IToolsAgentServiceContract
    {
        public AgentToolsProxy() : 
            base(new NetNamedPipeBinding() { ReceiveTimeout = TimeSpan.MaxValue, SendTimeout = TimeSpan.MaxValue }, AgentWcfHost<AgentTools, IToolsAgentServiceContract>.EndpointAddress())
        {
        }

        /// <summary>
        /// The same retry loop as ToolsProxy.WaitForWcf: up to 50 Open attempts one second apart,
        /// returning true only if one succeeds.
        /// </summary>
        public static bool WaitForWcf(ref AgentToolsProxy instance)
        {
            bool ret = false;

            int waitCounter = 0;
            instance = new AgentToolsProxy();
            while (waitCounter < 50)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    instance.Abort();
                    instance = new AgentToolsProxy();

                    System.Threading.Thread.Sleep(1000);
                    waitCounter++;
                    continue;
                }

                break;
            }

            if (waitCounter != 50)
            {
                ret = true;
            }

            return ret;

        }

        #region IToolsServiceContract Members

        public void RebootToPE()
        {
            base.Channel.RebootToPE();
        }

        public bool AbortCurrentHWTest()
        {
            return base.Channel.AbortCurrentHWTest();
        }

        public bool IS_SSD(uint index, ref bool bIsSSD)
        {
            return base.Channel.IS_SSD(index, ref bIsSSD);
        }
        #endregion
    }

    public class AgentToolsHost : AgentWcfHost<AgentTools, IToolsAgentServiceContract>
    {
    }
}
