/*
 * Registers the plugin's startup hooks with the host through MEF as a single shared IModuleInit.
 * Initialize always subscribes to the plugin-load message, and to the command-line message only on
 * systems older than Windows 10; both handlers run on the UI thread. Command-line switches trigger
 * a license-status refresh, and the collect switch also saves the result through CollectKeyStatus.
 * Both paths run only when the imported browser service allows a connection and the license
 * service import is present.
 */
using System;
using System.ComponentModel.Composition;
using WelbeLio.Logger;
using WelbeLio.PubSub;
using WelbeLio.Plugins;
using WelbeLio.App;
using WelbeLio.APIs;
using MiteVel.Utilities.VCUtilities;
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;
using IoloLicenseStatus = PELVOVANIntegrations.Tools.TalneniaLicenseStatus;
using PremiumToolsPL.ViewModel;
using MiteVel.Utilities.KeyUtilities;

namespace PremiumToolsPL
{
    /// <summary>
    /// Shared creation policy means one instance per container serves every importer.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class PremiumToolsModuleInit : IModuleInit
    {
        /// <summary>
        /// The initializer supplies a logger at construction; MEF may overwrite the field when it
        /// satisfies imports afterwards.
        /// </summary>
        [Import]
        private ILogger _logger = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILogger>();

        [Import]
        private ILaunchBrowser _internetConnectionStatus;
        
        [Import]
        private IIoloCommon _ioloCommon;

        public void Initialize()
        {
            IsInitialized = true;

            // Command-line handling is skipped entirely on Windows 10 and later, so neither switch
            // has any effect there.
            if (VCCommonFunc.Instance.IsWin10orLaterSystem() == false)
            {
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine, DispatchThread.UIThread);
            }
            
            CrossModuleCommunication<PluginLoadXME>.Subscribe(PluginsLoaded, DispatchThread.UIThread);
        }

        private void PluginsLoaded(PluginLoadXME pluginLoadXme)
        {
            // ProgramOptimizerViewModel is resolved only when the check returns exactly 1; the
            // returned instance is discarded, so the call matters only for the resolution itself.
            if (VCCommonFunc.Instance.IsProcessExistsInActiveSession("VCAdmin") == 1)
            {
                WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ProgramOptimizerViewModel>();
            }

        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            try
            {
                // Each parameter is matched exactly and case-sensitively, and unknown values are
                // ignored; a list containing both switches runs both, in order.
                foreach (string commandLine in xme.CommandLineParameters)
                {
                    switch (commandLine)
                    {                        
                        case "CheckIoloLicense":
                            //Used to activate iolo
                            ActivateIolo();
                            break;
                        
                        case Constants.COLLECTACTIVESTSTUS:
                            //For OCC calling after activation
                            CollectKeyStatusInfo(); 
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the connection check land here, because that check sits outside
                // the inner try blocks of both helpers.
                var message = string.Format("Exception when checking Iolo Status {0},{1}",ex.Message,ex.StackTrace);
                _logger.Log(message, Category.Exception, Priority.High);
            }
        }

        
        private void ActivateIolo()
        {
            if (_internetConnectionStatus.IsConnectionAllowed(false, false))
            {
                try
                {
                    
                    if (_ioloCommon != null)
                    {
                        int daysRemaining;
                        string key;
                        string email;
                        IoloLicenseStatus status;
                        // Only status and days remaining are logged; the key and email are
                        // discarded, and any exception from the refresh is swallowed.
                        _ioloCommon.RefreshLicenseStatus(out status, out daysRemaining,out email, out key, true);
                        var message = string.Format("Refresing iolo status returned {0} with {1} days remaining", status, daysRemaining);
                        _logger.Log(message, Category.User, Priority.Normal);
                    }

                }
                catch
                {
                }
            }
        }
        
        private void CollectKeyStatusInfo()
        {
            if (_internetConnectionStatus.IsConnectionAllowed(false, false))
            {
                try
                {

                    if (_ioloCommon != null)
                    {

                        int daysRemaining;
                        string key;
                        string email;
                        IoloLicenseStatus status;
                        _ioloCommon.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, true);

                    
                        CollectKeyStatus collectStatus = new CollectKeyStatus();
                        // The Boolean result of the save is ignored, so a failed save leaves no
                        // log entry here.
                        collectStatus.SaveKeyStatusInfo(key, email, status, daysRemaining, "TimingCollects", "TimingCollect");
                    }

                }
                catch
                {
                }
            }
        }




        public void ConfigureLocalization()
        {
            // Any kind of localization that you want to do can go in here.
        }


        #region IModuleInit Members

        public bool IsInitialized { get; set; }

        #endregion

      
    }
}
