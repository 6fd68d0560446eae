/*
 * Shared MEF module initializer that, only in the agent process, opens the performance WCF host
 * and registers it under the name "Performance".
 */
using System.ComponentModel.Composition;
using WelbeLio.Plugins;
using WelbeLio.App;
using WelbeLio.WcfHelper;
using PerformanceMonitorBL.WCF;

namespace PerformanceMonitorBL
{
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class ModuleInit: IModuleInit
    {
        #region Implementation of IModuleInit

        public void Initialize()
        {
            // Set before the host check, so processes that skip hosting still report themselves
            // initialized.
            IsInitialized = true;
            IsPublished = false;

            if (AppCore.HostProcess == VCHostProcess.Agent)
            {
                PerformanceHost perfService = new PerformanceHost();
                // Opened before registration, so an exception here leaves nothing registered.
                perfService.Open();
                AppCore.WcfHosts.RegisterHost("Performance", perfService);
            }
        }

        public void ConfigureLocalization()
        {

        }

        public bool IsInitialized
        {
            get;
            set;
        }

        public bool IsPublished
        {
            get;
            set;
        }
        #endregion
    }
}
