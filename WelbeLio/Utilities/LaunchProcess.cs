using System;
using System.ServiceProcess;

namespace WelbeLio.Utilities
{
    /// <summary>
    /// Starts the suite's background hosts.
    /// </summary>
    public class LaunchProcess
    {
        private const string VCAGENT_SERVICE = "VCAgent";
        private const int SERVICE_START_TIMEOUT_SECONDS = 30;

        /// <summary>
        /// Starts the VCAgent service if it is stopped, with the command as its start argument
        /// (none when empty); with wait, returns once it runs or the timeout passes.
        /// </summary>
        public bool OpenVCAgentServic(bool wait, string command)
        {
            try
            {
                using (ServiceController service = new ServiceController(VCAGENT_SERVICE))
                {
                    if (service.Status != ServiceControllerStatus.Running && service.Status != ServiceControllerStatus.StartPending)
                    {
                        if (string.IsNullOrEmpty(command))
                            service.Start();
                        else
                            service.Start(new[] { command });
                    }
                    if (wait)
                        service.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(SERVICE_START_TIMEOUT_SECONDS));
                    return service.Status == ServiceControllerStatus.Running;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
