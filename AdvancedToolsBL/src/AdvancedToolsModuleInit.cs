using System;
using System.Linq;
using AdvancedToolsAPI;
using WelbeLio.Plugins;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.PubSub;
using AdvancedToolsBL.Wcf;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.WcfHelper;
using System.Threading;
using System.Windows;
using WelbeLio.VGNotification;
using AdvancedToolsBL.HardwareDiagnostic.DalvetiaWcf;
using AdvancedToolsBL.HardwareDiagnostic.VCWcf;
using AdvancedToolsBL.WcfAgent;


namespace AdvancedToolsBL
{
    /// <summary>
    /// Advanced Tools module initial.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    class AdvancedToolsModuleInit : IModuleInit
    {

        [Import]
        private IREAD _read;

        #region IModuleInit Members

        /// <summary>
        /// Entry for initializing module, do the UI drawing work, register event handler, get config flags, etc.
        /// </summary>
        public void Initialize()
        {
            // Both flags are reset so every initialization can publish the uninstall handling once
            // again.
            this.IsInitialized = true;
            IsUninstallPublished = false;
            IsPublished = false;

            // Both handlers read the same command-line message; ParseCommandLine handles uninstall
            // and settings, RunReinstall the reinstall switch.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.PublisherThread);
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(RunReinstall, DispatchThread.PublisherThread);
            CrossModuleCommunication<QueryConfigSettingXME>.SubscribeForQuery("AdvancedTools", QueryPAYGSetting);

            // Each host process opens only the WCF services the other processes call into it for.
            if (AppCore.HostProcess == VCHostProcess.VCAgent)
            {
                AgentToolsHost host = new AgentToolsHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("AgentTools", host);


            }


            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                ToolsHost host = new ToolsHost();
                host.Open();
                AppCore.WcfHosts.RegisterHost("AdvanceTool", host);

                DalvetiaHost serviceHost = new DalvetiaHost();
                serviceHost.Open();
                AppCore.WcfHosts.RegisterHost("DalvetiaTool", serviceHost);
            }


            if (AppCore.HostProcess == VCHostProcess.VCMain)
            {

                DalvetiaFinishHost serviceHost = new DalvetiaFinishHost();
                serviceHost.Open();
                AppCore.WcfHosts.RegisterHost("dalvetiaFinish", serviceHost);
            }



        }

        /// <summary>
        /// Configures the localization of this module.
        /// </summary>
        public void ConfigureLocalization()
        {
        }


        /// <summary>
        /// Parse the command line parameters and handle uninstall and setting change requests.
        /// </summary>
        /// <param name="xme"></param>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            // Only the uninstall case is limited to one run per instance, by IsUninstallPublished.
            if (!this.IsPublished)
            {
                // whether command parameters including uninstall.
                foreach (string parameter in xme.CommandLineParameters)
                {
                    switch (parameter.ToLowerInvariant())
                    {                        
                        case "-uninstall":

                            // Notification removal is done only in the service process, so it is
                            // not repeated by other hosts.
                            if (AppCore.HostProcess == VCHostProcess.VCService)
                            {
                                if (!IsUninstallPublished)
                                {
                                    this.IsUninstallPublished = true;
                                    RemoveVGNotification();
                                }
                            }                            
                            
                            break;
                        case "changeadvancesetting":
                            IHDDConfigSettingManager hddConfigMgr = AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>();
                            AdvancedToolsAPI.HDDConfigSettings settings = hddConfigMgr.GetConfigSetting();
                            settings.ConnectPayAsYouGo = true;
                            hddConfigMgr.SaveConfigSetting(settings);

                            break;

                    }
                }
            }
        }

        /// <summary>
        /// ReinstatllVA
        /// </summary>
        /// <param name="xme">command line parameters </param>
        private void RunReinstall(CommandLineParametersXME xme)
        {
            foreach (string cmd in xme.CommandLineParameters)
            {
                // Case-sensitive, unlike ParseCommandLine, so only the exact text "Reinstall"
                // triggers it.
                switch (cmd)
                {
                    case "Reinstall":

                        //reinstall Read
                        if (null == _read)
                        {
                            _read = AppCore.ApplicationService.GetInstanceOf<IREAD>();
                        }
                        _read.LaunchREAD();
                        break;
                }
            }

        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; set; }
        #endregion

        /// <summary>
        /// Gets or sets a value indicating whether this instance is uninstall published.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is uninstall published; otherwise, <c>false</c>.
        /// </value>
        public bool IsUninstallPublished
        {
            get;
            set;
        }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is published.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance is published; otherwise, <c>false</c>.
        /// </value>
        public bool IsPublished { get; set; }


        /// <summary>
        /// Remove VG notification when Uninstall happened
        /// </summary>
        private bool RemoveVGNotification()
        {
            //Do NOT remove the following thread!! This code is to except 
            //InvalidOperation from VGNotification component, which will be
            //thrown if a STA thread is not found.
            bool ret = true;
            // The notification component needs an STA thread; the caller blocks until it finishes,
            // polling once a second.
            Thread thread = new Thread(() =>
            {
                VGNotification notificationService = new  VGNotification();
                ret = notificationService.RemoveNotification("CreateDisc");
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.IsBackground = true;
            thread.Start();
            while (thread.IsAlive)
            {
                Thread.Sleep(1000);
            }
            
            // Read only after the worker has ended, so ret holds its final result.
            return ret;
        }


        /// <summary>
        /// Answers the "AdvancedTools" query with the pay-as-you-go connection setting from the
        /// config file.
        /// </summary>
        private object QueryPAYGSetting(QueryConfigSettingXME config)
        {
            IHDDConfigSettingManager hddConfigMgr = AppCore.ApplicationService.GetInstanceOf<IHDDConfigSettingManager>();
            return hddConfigMgr.GetConfigSetting().ConnectPayAsYouGo;            
        }
    }

    
}
