/*
 * Adapts the tool library's manager object to the common licensing interface: showing upsell
 * pages, reading license status and registration details, activating a key, and releasing the
 * library's COM objects. Every call goes through the static manager held by IoloSharedObjects and
 * converts the library's integer codes to and from the interface enums. Exceptions are not
 * rethrown; their stack trace is logged at high priority.
 */
using JalreZa.Log;
using System;
using ioloToolsTypeLib;
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;
using IoloLicenseStatus = PELVOVANIntegrations.Tools.TalneniaLicenseStatus;
using IoloLicenseErrorCodes = PELVOVANIntegrations.Tools.TalneniaLicenseErrorCodes;
using IoloLicenseSource = PELVOVANIntegrations.Tools.TalneniaLicenseSource;

namespace JalreZa.IoloCommonWcf
{
    public partial class IoloCommonImpl  : IIoloCommon
    {
        private readonly Logger _logger = Logger.Instance;

        // Kills IOLO
        public void ReleaseIoloObjects()
        {
            // Releases every cached tool and then the static manager itself. The manager field is
            // readonly and is never recreated, so no other method here should be called after
            // this.
            IoloSharedObjects.ReleaseObjects();
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source, string UICulture)
        {
            try {
                var manager = IoloSharedObjects.ToolManager;
                // The default of 3 covers every status other than the two mapped below.
                var reasonStatus = 3; //MemoryTrialActivation

                switch (reason)
                {
                    case IoloLicenseStatus.Normal:
                        reasonStatus = 1; //MemoryTrialExpired
                        break;
                    case  IoloLicenseStatus.PermanentNotCountingDown:
                        reasonStatus = 2; //MemoryLicenseRenewalReminder
                        break;
                }

                // Sources not listed in the switch keep 1, the same value as App.
                int displaySource = 1;

                switch (source)
                {
                    case IoloLicenseSource.App:
                        displaySource = 1;  //APP (as in APPLICATION menu item)
                        break;
                    case IoloLicenseSource.Integration:
                        displaySource = 2;  //NATIVE
                        break;
                    case IoloLicenseSource.MainWindow:
                        displaySource = 3;  //FIRST_TIME_USER
                        break;
                    case IoloLicenseSource.Memory:
                        displaySource = 4;  //MEMORY
                        break;
                }

                manager.DisplayUpsell(reasonStatus, UICulture, displaySource);
            }
            catch (Exception ex) {
                _logger.Log(string.Format("Iolo Exception on IoloCommonImpl DisplayUpsellOrLicenseMaintenancePage {0}", ex.StackTrace),
                                          Category.Exception, Priority.High);
            }
        }

        /// <summary>
        /// Asks the manager once using the caller's flag. If the trial is reported as having no
        /// connection and InternetConnect allows going online, it asks again with connecting
        /// enabled, so the online answer replaces code, status and days. For example, a first
        /// result of TrialedWithNoConnection on a normal link triggers the second call.
        /// </summary>
        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key,
                                                          bool canConnectToInternet = false)
        {
            try {
                var manager = IoloSharedObjects.ToolManager;

                int myStatus;
                var code = manager.GetLicenseStatus(out myStatus, out daysRemaining, canConnectToInternet);
                status = (IoloLicenseStatus)myStatus;

                var internetConnectCheck = new InternetConnect();
                
                if (status == IoloLicenseStatus.TrialedWithNoConnection
                    && internetConnectCheck.IsConnectionAllowed())
                {
                    code = manager.GetLicenseStatus(out myStatus, out daysRemaining, true);
                }

                // Read again because the second query may have changed myStatus.
                status = (IoloLicenseStatus) myStatus;
                manager.GetRegistrationInfo(out email, out key);

                return (IoloLicenseErrorCodes)code;
            }
            catch (Exception ex) {
                _logger.Log(string.Format("Iolo Exception on IoloCommonImpl RefreshLicenseStatus {0}", ex.StackTrace),
                            Category.Exception, Priority.High);
            }

            // All out parameters must be assigned before returning, so the failure path resets
            // them here even if some were already set before the exception.
            status = IoloLicenseStatus.Normal;
            daysRemaining = 0;
            email = string.Empty;
            key = string.Empty;

            return IoloLicenseErrorCodes.UnknownError;
        }

        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            try {
                int errorCode;
                var manager = IoloSharedObjects.ToolManager;
                // The library reports the outcome through errorCode rather than by throwing, and
                // the value is passed back unchanged as the enum.
                manager.ActivateLicense(key, email, out errorCode);

                return (IoloLicenseErrorCodes)errorCode;
            }
            catch (Exception ex) {
                _logger.Log(string.Format("Iolo Exception on IoloCommonImpl ActivateLicense {0}", ex.StackTrace),
                            Category.Exception, Priority.High);
            }

            return IoloLicenseErrorCodes.UnknownError;
        }
    }
}
