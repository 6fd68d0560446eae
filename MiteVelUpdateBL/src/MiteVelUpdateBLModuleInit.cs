/*
 * Wires the update module into the host. On initialization it subscribes to command-line and
 * plugin-load broadcasts, answers two cross-module queries, and opens the WCF host that suits the
 * current process. Command-line switches and the end of plugin loading lead into MiteVelSelfUpdate
 * or the shared MiteVelUpdateBL instance. They are gated by the update-check manager's launch flag
 * and by the self-update setting, which this module itself answers through QueryMiteVelSetting.
 * QuerySelfUpdateAvailable exposes the business object's status and whether its check event is
 * still unsignaled.
 */
using System;
using System.Windows.Threading;

using WelbeLio.Plugins;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.PubSub;
using WelbeLio.Logger;

using System.ComponentModel.Composition;
using MiteVelUpdateBL.Wcf;
using WelbeLio.Localization;
using WelbeLio.WcfLocalization;
using System.IO;
using Microsoft.WindowsAPICodePack.Dialogs;
using App = WelbeLio.App;


namespace MiteVelUpdateBL
{
    /// <summary>
    /// Implementation of WelbeLio.Plugins.IModule interface.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IModuleInit))]
    public class MiteVelUpdateBLModuleInit : IModuleInit
    {
	    const string VC_REG_PATH = "SOFTWARE\\Sony Corporation\\VAIO Care";

	    private bool m_isInitialized = false;

        public bool IsInitialized
        {
            get { return this.m_isInitialized; }
            set { this.m_isInitialized = value; }
        }	// Property IsInitialized

        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// IsInitialized is set before subscribing, so it reads true even if a subscription throws.
        /// </summary>
        public void Initialize()
        {
            this.IsInitialized = true;

            // Command lines are handled on the GUI thread and plugin-load notices on the IO
            // thread; both queries register under the module name.
            CrossModuleCommunication<CommandLineParametersXME>.Subscribe((xme) =>
                {
                    ParseCommandLine(xme);
                }, DispatchThread.GUI);

            CrossModuleCommunication<PluginLoadXME>.Subscribe((xme)=>
            {
                OnPluginsLoadedAndInitialized(xme);
            }, DispatchThread.IO);

            CrossModuleCommunication<QueryMiteVelSelfUpdateXME>.SubscribeForQuery("MiteVelUpdateBL",
                (xme) =>
                {
                    return QuerySelfUpdateAvailable(xme);
                }
            );

            CrossModuleCommunication<QueryMiteVelSettingXME>.SubscribeForQuery("MiteVelUpdateBL",
                (xme) =>
                {
                    return QueryMiteVelSetting(xme);
                }
            );
            /**
             * 
             * Setup IPC using Named pipes
             * 
             * 
             */

            if (App.AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                StartVCAdminUpdateHosts();
            }
            if (App.AppCore.HostProcess == VCHostProcess.VCService)
            {
                StartUpdateDataHost();
            }
        }

        /// <summary>
        /// Opens the update service host and registers it with the app core under the module name;
        /// only the VCAdmin process does this.
        /// </summary>
        private void StartVCAdminUpdateHosts()
        {
            MiteVelUpdateHost updateHost = new MiteVelUpdateHost();
            updateHost.Open();
            App.AppCore.WcfHosts.RegisterHost("MiteVelUpdateBL", updateHost);
        }

        /// <summary>
        /// Opens the completion-event host served by UpdateEventData. Only the VCService process
        /// does this, and that is the process in which UpdateEventData handles notices locally.
        /// </summary>
        private void StartUpdateDataHost()
        {
            VCWcf.UpdateEventHost updateDataHost = new VCWcf.UpdateEventHost();
            updateDataHost.Open();
            App.AppCore.WcfHosts.RegisterHost("MiteVelUpdateBL", updateDataHost);
        }

        /// <summary>
        /// Matches each argument case-insensitively against three switches and ignores the rest.
        /// Several switches on one line are each acted on, in order.
        /// </summary>
        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            for (int i = 0; i < xme.CommandLineParameters.Length; i++)
            {
                string commandLineParameter = xme.CommandLineParameters[i];
                switch (commandLineParameter.ToLowerInvariant())
                {
		            // USERUPDATE - User started explicitly update via the System Tray
		            //              icon
                    case "-selfupdate":
                        if (App.AppCore.HostProcess == VCHostProcess.VCMain)
                        {
                            // checkingsetting is filled by the reply callback. This switch's entry
                            // is blanked in the message's array, so anything reading that array
                            // later sees an empty string.
                            bool checkingsetting = false;
                            // User checking Update indicator
                            xme.CommandLineParameters[i] = string.Empty;
                            // The first reply's PluginReply must be a bool, and true means
                            // self-update is enabled. The flag is read right after Ask returns, so
                            // only a reply delivered during Ask counts.
                            Action<CrossModuleCallbackData[]> action = (replyData) =>
                            {
                                if (replyData != null
                                    && replyData.Length > 0
                                    && false != (bool)replyData[0].PluginReply)
                                {
                                    checkingsetting = true;
                                }
                                return;
                            };
                            QueryMiteVelSettingXME settingConfig = new WelbeLio.PubSub.QueryMiteVelSettingXME { EventTarget = "CheckingMiteVelSetting" };
                            CrossModuleCommunication<WelbeLio.PubSub.QueryMiteVelSettingXME>.Ask(settingConfig, action);

                            // Runs the check with argument true only when the setting is on and
                            // the launch flag is off.
                            if (checkingsetting)
                            {
                                if (WelbeLio.VAIOUpdateCheckMgr.LaunchVAIOUpdateAppIsEnbale() == false)
                                {
                                    MiteVelSelfUpdate selfUpdate = new MiteVelSelfUpdate();
                                    selfUpdate.CheckSelfUpdate(true);
                                }
                            }
                        }
                        break;

                    // AUTOUPDATE - This should start a quite self-update process, no prompts
                    //              asking the use if they want to check for updates. This is
                    //              typically used when lanching VCAdmin on the periodic update
                    //              interval that VAIO Care has.
                    case "-selfmanualupdate":
                        // Runs the check with argument false without consulting the setting or the
                        // launch flag.
                        if (App.AppCore.HostProcess == VCHostProcess.VCMain)
                        {
                            MiteVelSelfUpdate selfUpdate = new MiteVelSelfUpdate();
                            selfUpdate.CheckSelfUpdate(false);
                        }
                        break;

                    // SELFUPDATEMANUAL - This will always be started by VSUAPI.exe using
                    //                    the command line -selfupdatemanual. VSUAPI.exe
                    //                    only gets called by the system after periodic updates
                    //                    notifications are dismissed in the EAM.

                    case "-selfupdatemanual":
                        // Here the launch flag must be on, the reverse of -selfupdate. Only the
                        // service process downloads, and the result code is discarded.
                        if (WelbeLio.VAIOUpdateCheckMgr.LaunchVAIOUpdateAppIsEnbale())
                        {
                            if (App.AppCore.HostProcess == VCHostProcess.VCService)
                            {
                                MiteVelUpdateBL updateBL = App.AppCore.ApplicationService.GetInstanceOf<MiteVelUpdateBL>();
                                updateBL.DownloadAndInstallSelfUpdate();
                            }
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs on the IO thread, so this thread waits while GetAvailableSelfUpdate shows its
        /// dialog through the dispatcher; any exception is swallowed.
        /// </summary>
        private void OnPluginsLoadedAndInitialized(PluginLoadXME obj)
        {
            // **********************************************
            //
            //  VAIO Care self-Update, checking if new VAIO 
            //  update is avaialble.  
            //      
            // **********************************************

            try
            {
                if (App.AppCore.HostProcess == WelbeLio.App.VCHostProcess.VCService)
                {
                    // Only the untargeted notice that marks initialization goes on; targeted or
                    // non-initialization notices are ignored.
                    if (!string.IsNullOrEmpty(obj.EventTarget) || !obj.InitializedEvent)
                    {
                        return;
                    }
                    if (WelbeLio.VAIOUpdateCheckMgr.LaunchVAIOUpdateAppIsEnbale())
                    {
                        bool checkingsetting = false;
                        // User checking Update indicator
                        Action<CrossModuleCallbackData[]> action = (replyData) =>
                        {
                            if (replyData != null
                                    && replyData.Length > 0
                                    && false != (bool)replyData[0].PluginReply)
                            {
                                checkingsetting = true;
                            }
                            return;
                        };
                        QueryMiteVelSettingXME settingConfig = new WelbeLio.PubSub.QueryMiteVelSettingXME { EventTarget = "CheckingMiteVelSetting" };
                        // Same setting query as for -selfupdate; a missing or false reply skips
                        // the check.
                        CrossModuleCommunication<WelbeLio.PubSub.QueryMiteVelSettingXME>.Ask(settingConfig, action);
                        if (checkingsetting)
                        {
                            MiteVelUpdateBL updateBL = App.AppCore.ApplicationService.GetInstanceOf<MiteVelUpdateBL>();
                            updateBL.GetAvailableSelfUpdate();
                        }
                    }
                }
            }
            catch
            {
            }
        }

		/// <summary>
		/// Gets a registry value from the given rego path and subkey using the local machine subtree
		/// </summary>
		/// <param name="strRegPath">Path to desired regitry set</param>
		/// <param name="strSubKey">Subkey of regitry set - desired value</param>
		/// <returns>String of registry key value, empty string if not found or empty</returns>
		private string GetPathRegistData(string strRegPath, string strSubKey)
		{
            string strRegistData = string.Empty;
            try
            {
                // Opened read-only. A value of any registry type comes back through ToString, and
                // a missing key, a missing value or any exception leaves the empty string.
                Microsoft.Win32.RegistryKey regKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(strRegPath, false);
                if (regKey != null)
                {
                    object objResult = regKey.GetValue(strSubKey);
                    if (objResult != null)
                    {
                        strRegistData = objResult.ToString();
                    }
                }
                regKey.Close();
            }
            catch (Exception)
            {

            }
            return strRegistData;
		}	// Function GetPathRegistData

        /// <summary>
        /// "CheckingMiteVelSetting" is answered with the user's update-check setting of
        /// UpdateSetting.config.
        /// </summary>
        private object QueryMiteVelSetting(QueryMiteVelSettingXME config)
        {
            // Only this target reads the config; any other target answers false.
            if (config.EventTarget == "CheckingMiteVelSetting")
            {
                DorvoRia.IMiteVelUpdateConfigSettingManager settingMgr = App.AppCore.ApplicationService.GetInstanceOf<DorvoRia.IMiteVelUpdateConfigSettingManager>();
                return settingMgr.GetConfigSetting().EnableSelfUpdate;
            }
            return false;
        }

        /// <summary>
        /// Answers false for every target when the launch flag is off, and for unknown targets.
        /// </summary>
        private object QuerySelfUpdateAvailable(QueryMiteVelSelfUpdateXME config)
        {
            bool checkingState = false;
            if (WelbeLio.VAIOUpdateCheckMgr.LaunchVAIOUpdateAppIsEnbale())
            {
                MiteVelUpdateBL updateApp = App.AppCore.ApplicationService.GetInstanceOf<MiteVelUpdateBL>();
                switch (config.EventTarget)
                {
                    case "SelfUpdateAvailable":
                        // Returns the SelfUpdateStatus value, not a bool, so askers must cast it
                        // to that type.
                        return updateApp.GetSelfUpdate;

                    case "CheckingSelfUpdate":
                        try
                        {
                            // WaitOne(1) waits at most one millisecond, and false means the event
                            // is unsignaled, so GetAvailableSelfUpdate is still checking. A null
                            // handle, meaning no check yet, and a failed wait both answer false.
                            if ((updateApp.EventHandleNet != null) && (!updateApp.EventHandleNet.WaitOne(1)))
                            {
                                checkingState = true;
                            }
                        }
                        catch
                        {
                            checkingState = false;
                        }
                        return checkingState;

                    default:
                        break;
                }
            }
            return checkingState;
        }

    }	// Class MiteVelUpdateBLModuleInit
}	// Namespace
