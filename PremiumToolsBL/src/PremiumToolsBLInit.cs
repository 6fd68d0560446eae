/*
 * Module start-up for the premium tools. When MEF initializes the module inside the admin host
 * process, it starts a background thread. That thread opens the WCF hosts for the program, memory
 * and network tools and registers each with AppCore.WcfHosts. In any other process Initialize only
 * marks the module initialized. Each host is handled in its own try block, and failures are logged
 * through LogHostFailure.
 */
using System;
using System.ComponentModel.Composition;
using WelbeLio.Plugins;
using WelbeLio.App;
using WelbeLio.WcfHelper;
using System.Threading;
using WelbeLio.Logger;
using WelbeLio;

namespace PremiumToolsBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PremiumToolsBLInit: IModuleInit
    {      

        #region IModuleInit Members

        /// <summary>
        /// IsInitialized is set before the hosts start and does not wait for them. It can therefore
        /// report true while hosts are still opening or after they have failed.
        /// </summary>
        public void Initialize()
        {
            IsInitialized = true;

            if (AppCore.HostProcess == WelbeLio.App.VCHostProcess.eVCAdmin)
            {
                // A background thread keeps Initialize from blocking on host start-up and does not
                // keep the process alive at shutdown.
                var thread = new Thread(StartVCAdminTalneniaHosts)
                {
                    IsBackground = true,
                    Name = "VCAdmin Talnenia Host Thread",
                    Priority = ThreadPriority.Normal
                };

                thread.Start();
            }
        }

        private void StartVCAdminTalneniaHosts()
        {
            // Each host is opened before it is registered, so an Open failure leaves that host
            // unregistered; the failure is logged and the later hosts are still started.
            try
            {
                // Hosts are registered under their contract names, not the tool names; for example
                // ProgramAccelerator is registered as ProgramOptimizer.
                var programAcceleratorHost = new ProgramAcceleratorWcf.ProgramAcceleratorHost();
                programAcceleratorHost.Open();
                AppCore.WcfHosts.RegisterHost("ProgramOptimizer", programAcceleratorHost);
            }
            catch (Exception ex)
            {
                LogHostFailure("ProgramOptimizer", ex);
            }

            try
            {
                var memoryMechanicHost = new MemoryMechanicWcf.MemoryMechanicHost();
                memoryMechanicHost.Open();
                AppCore.WcfHosts.RegisterHost("MemoryOptimizer", memoryMechanicHost);
            }
            catch (Exception ex)
            {
                LogHostFailure("MemoryOptimizer", ex);
            }

            try
            {
                var netBoosterHost = new NetBoosterWcf.NetBoosterHost();
                netBoosterHost.Open();
                AppCore.WcfHosts.RegisterHost("NetworkOptimizer", netBoosterHost);
            }
            catch (Exception ex)
            {
                LogHostFailure("NetworkOptimizer", ex);
            }

            // These log lines run after all three hosts were attempted, and their order differs from
            // the registration order.
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered NetworkOptimizer", 
                Category.Debug, Priority.Medium);
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered MemoryOptimizer", 
                Category.Debug, Priority.Medium);
            AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("registered ProgramOptimizer", 
                Category.Debug, Priority.Medium);
        }

        /// <summary>
        /// Logging is guarded because it runs inside catch blocks. A throwing logger would
        /// otherwise leave StartVCAdminTalneniaHosts and skip the remaining hosts.
        /// </summary>
        private static void LogHostFailure(string name, Exception ex)
        {
            try
            {
                AppCore.ApplicationService.GetInstanceOf<ILogger>().Log("failed to start " + name + ": " + ex,
                    Category.Debug, Priority.Medium);
            }
            catch (Exception)
            {
            }
        }

        public void ConfigureLocalization() { }

        public bool IsInitialized { get; set; }

        #endregion
    }
}
