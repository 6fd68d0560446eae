/*
 * Hooks the module into the command-line message at start-up and acts on three switches, only in
 * the VCShell host. -versionsave writes the version listing, -checksysteminfo writes the system
 * information XML, and -getsysteminfo writes the XML and then sets up the scheduled task.
 * Arguments are matched case-insensitively, one at a time, in the order given.
 */
using System;
using System.ServiceProcess;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace SystemSupportBL
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class SystemSupportModuleInit : IModuleInit
    {
        #region IModuleInit Member

        public void Initialize()
        {
            IsInitialized = true;
            IsPublished = false;
            // IsPublished is reset to false here, so the first -versionsave after initialisation
            // is acted on.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe(this.ParseCommandLine);
        }

        public void ConfigureLocalization()
        {

        }

        #endregion IModuleInit Member

        #region IModuleInit Properties

        public bool IsInitialized { get; set; }

        public bool IsPublished{ get; set; }

        #endregion IModuleInit Properties

        #region Private method

        /// <summary>
        /// parameter analysis
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            SystemInformationBL systemInformationBL;

            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string s = xme.CommandLineParameters[i];
                switch (s.ToLowerInvariant())
                {
                    // Create file txt contain information version VAIO Care
                    case "-versionsave":
                        // IsPublished limits the listing to once per module instance even if the
                        // switch repeats. The object is made with new, so its imports are not
                        // filled, and the listing does not use them.
                        if ((AppCore.HostProcess == VCHostProcess.VCShell) && !IsPublished)
                        {
                            IsPublished = true;
                            systemInformationBL = new SystemInformationBL();
                            systemInformationBL.SaveAssemblyVersions();
                        }
                        break;

                    // Create file xml contain system information
                    case "-checksysteminfo":
                        if (AppCore.HostProcess == VCHostProcess.VCShell)
                        {
                            // The argument is blanked in the message's own array, so code that
                            // reads the array afterwards sees an empty string instead of the
                            // switch.
                            xme.CommandLineParameters[i] = string.Empty;
                            systemInformationBL = AppCore.ApplicationService.GetInstanceOf<SystemInformationBL>();
                            systemInformationBL.SaveSystemInformationFile();

                        }
                        break;
                    case "-getsysteminfo":
                        if (AppCore.HostProcess == VCHostProcess.VCShell)
                        {
                            xme.CommandLineParameters[i] = string.Empty;
                            systemInformationBL = AppCore.ApplicationService.GetInstanceOf<SystemInformationBL>();
                            systemInformationBL.SaveSystemInformationFile();
                            // Runs after the save, which looks up the agent if the import left it
                            // null; CreateTaskScheduler does not look it up itself.
                            systemInformationBL.CreateTaskScheduler();
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        #endregion Private method
    }
}
