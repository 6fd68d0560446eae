/*
 * Serves license status through one shared component that either calls the license implementation
 * in the same process or forwards to it over a named-pipe proxy. Outside the admin host process,
 * the constructor creates a proxy and subscribes to command-line messages. Inside that process no
 * proxy exists, and every operation builds a local IoloCommonImpl instead. The first read of
 * IoloStatus triggers one refresh, whose result is cached together with DaysRemaining. A /iolo:
 * command-line argument, once applied, takes precedence over that lazy refresh, and connection
 * failures fall back to NotRegistered with a ComError code.
 */
using System;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;
using MiteVel.Utilities.KeyUtilities;
using WelbeLio.App;
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;
using IoloLicenseStatus = PELVOVANIntegrations.Tools.TalneniaLicenseStatus;
using IoloLicenseErrorCodes = PELVOVANIntegrations.Tools.TalneniaLicenseErrorCodes;
using IoloLicenseSource = PELVOVANIntegrations.Tools.TalneniaLicenseSource;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.PubSub;
using WelbeLio.Logger;
using CommonPluginBL.IoloCommonWcf;


namespace CommonPluginBL.IoloCommomWCF
{
    /// <summary>
    /// Shared creation means MEF gives every importer the same instance, so the cached status and
    /// flags below are common to all of them.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IIoloCommon))]
    public class IoloCommon : IIoloCommon
    {
        private bool _bRefreshedLicense;

        private IoloLicenseStatus _ioloStatus;
        public IoloLicenseStatus IoloStatus
        {
            get
            {
                // The first read fetches the status. Later reads return the cached value, even
                // when the setter or the command line put it there.
                if (!this._bRefreshedLicense)
                {
                    this.RefreshLicenseStatus2();
                }
              return this._ioloStatus;
            }
            set { this._ioloStatus  = value; }
        }

        public int DaysRemaining
        {
            get;
            private set;
        }

        /// <summary>
        /// Null only in the admin host, and every public method uses that to choose the in-process
        /// implementation over the pipe.
        /// </summary>
        private IoloCommonProxy _proxy;
        private readonly OperationContext _context;
        private ILogger _logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();

        public void ReleaseIoloObjects()
        {
            if (_proxy == null)
            {
                JalreZa.IoloCommonWcf.IoloCommonImpl proxy = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                proxy.ReleaseIoloObjects();
            }
            else
            {
                // PrepareProxy may replace _proxy, so it is passed by ref, and the call goes ahead
                // whatever PrepareProxy returns.
                PrepareProxy(ref this._proxy);
                _proxy.ReleaseIoloObjects();
            }
        }

        public bool UACAccepted {
            get;
            set;
        }

        /// <summary>
        /// True only for the three trial states, so any other status gives false. Reading it can
        /// trigger the first refresh.
        /// </summary>
        public bool CanIoloRun { get { return IoloStatus == IoloLicenseStatus.Trial
                || IoloStatus == IoloLicenseStatus.TrialAboutToExpire
                || IoloStatus == IoloLicenseStatus.TrialGrace; } }

        public bool ShowUpsell { 
            get { 
                // NotRegistered is also what a failed connection or a caught exception reports, so
                // a refresh failure turns the upsell on.
                return IoloStatus == IoloLicenseStatus.NotRegistered; 
            } 
        }

        /// <summary>
        /// Forwards to CanIoloRun and IoloStatus, so both sets of contract names share one cache.
        /// </summary>
        public bool CanTalneniaRun { get { return CanIoloRun; } }

        public IoloLicenseStatus TalneniaStatus
        {
            get { return IoloStatus; }
            set { IoloStatus = value; }
        }

        /// <summary>
        /// Becomes true once a /iolo: argument is applied. After that RefreshLicenseStatus2 stops
        /// writing the cache, but a successful proxy refresh still overwrites IoloStatus.
        /// </summary>
        private bool _isLicenseArgSet = false;

        public IoloCommon()
        {
            // Outside the admin host, calls go through the pipe proxy. Inside it no proxy is
            // created and calls run in-process.
            if (AppCore.HostProcess != VCHostProcess.MiteVelAdminHost)
            {
                this._proxy = new IoloCommonProxy();
            }
            else
            {
                _context = OperationContext.Current;
            }
            
            UACAccepted = false;            

            Initialize();
        }

        private bool PrepareProxy(ref IoloCommonProxy proxy)
        {
            // When the admin service does not open, the old proxy is left as it is and UACAccepted
            // becomes false.
            bool bConnected = VCCommonFunc.Instance.OpenVCAdminServic();
            if (bConnected)
            {
                // Handling WCF connection error
                if (proxy.State == CommunicationState.Closed
                    || proxy.State == CommunicationState.Closing
                    || proxy.State == CommunicationState.Faulted)
                {
                    // A closed or faulted WCF channel cannot be reused, so it is aborted and
                    // replaced before the wait.
                    proxy.Abort();
                    proxy = new IoloCommonProxy();
                }
                // Leaves _proxy pointing at a new proxy, opened if the pipe answered within the
                // retry window. The wait result itself is not used.
                IoloCommonProxy.WaitForWcf(ref proxy);
            }

            UACAccepted = bConnected;

            return bConnected;
        }

        private void RefreshLicenseStatus2()
        {
            // Set before the call, so a failing refresh is not retried by later reads of
            // IoloStatus.
            this._bRefreshedLicense = true;

            IoloLicenseStatus status;
            int daysRemaining;
            string email;
            string key;
            this.RefreshLicenseStatus(out status,
                out daysRemaining,
                out email,
                out key,
                false);
            
            // The out values are applied even when an error code comes back, so a failed refresh
            // caches NotRegistered and zero days, unless a command-line status already claimed the
            // cache.
            if( !this._isLicenseArgSet)
            {
                this.IoloStatus = status;
                this.DaysRemaining = daysRemaining;
            }
        }

        public void Initialize()
        {
            if (AppCore.HostProcess != VCHostProcess.MiteVelAdminHost)
            {
                // Only pipe clients listen for command-line parameters, so the admin host never
                // takes a /iolo: override.
                CrossModuleCommunication<CommandLineParametersXME>.Subscribe(ParseCommandLine);
            }
        }

        private void ParseCommandLine(CommandLineParametersXME xme)
        {
            const string LICENSE_ARG = "/iolo:";
            // Once one message has set a status, later messages are ignored.
            if (!this._isLicenseArgSet)
            {
                foreach (var item in xme.CommandLineParameters.Where(parameter => parameter.StartsWith(LICENSE_ARG)))
                {
                    // Reads the one character after the six-character prefix, so "/iolo:2" gives
                    // status 2. Later matching arguments in the same message overwrite earlier
                    // ones.
                    int licenseNumber = int.Parse(item[6].ToString());
                    this.IoloStatus = (IoloLicenseStatus)licenseNumber;
                    this._isLicenseArgSet = true;
                }
            }
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source, string UICulture)
        {
            if (_proxy == null)
            {
                JalreZa.IoloCommonWcf.IoloCommonImpl proxy = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                proxy.DisplayUpsellOrLicenseMaintenancePage(reason, source, UICulture);                
            }
            else
            {
                PrepareProxy(ref this._proxy);
                _proxy.DisplayUpsellOrLicenseMaintenancePage(reason, source, UICulture);                
            }
        }

        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false)
        {
            // The in-process path returns the implementation's values without touching the cached
            // IoloStatus or DaysRemaining.
            if (_proxy == null)
            {
                JalreZa.IoloCommonWcf.IoloCommonImpl proxy = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                return proxy.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
            }
            else
            {
                try
                {
                    if (PrepareProxy(ref _proxy))
                    {
                        IoloLicenseErrorCodes result = _proxy.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
                        // Only NoError updates the cache. Other codes are returned to the caller
                        // and leave the cache as it was.
                        if (result == IoloLicenseErrorCodes.NoError)
                        {
                            IoloStatus = status;
                            this.DaysRemaining = daysRemaining;
                        }
                        return result;
                    }
                    else
                    {
                        // A failed connection returns defaults instead of throwing, and ComError
                        // marks them as not coming from the service.
                        status = IoloLicenseStatus.NotRegistered;
                        daysRemaining = 0;
                        email = string.Empty;
                        key = string.Empty;
                        return IoloLicenseErrorCodes.ComError;
                    }                    
                }
                catch (Exception ex)
                {
                    // Only the stack trace is logged, and then the same defaults as a failed
                    // connection are returned.
                    _logger.Log(string.Format("Iolo Exception on IoloCommon.cs RefreshLicenseStatus {0}", ex.StackTrace),
                                                                   Category.Debug, Priority.High);
                    status = IoloLicenseStatus.NotRegistered;
                    daysRemaining = 0;
                    email = string.Empty;
                    key = string.Empty;
                    return IoloLicenseErrorCodes.ComError;
                }
            }
        }

        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            IoloLicenseErrorCodes result;

            if (_proxy == null)
            {
                JalreZa.IoloCommonWcf.IoloCommonImpl proxy = new JalreZa.IoloCommonWcf.IoloCommonImpl();
                result = proxy.ActivateLicense(key, email);
            }
            else
            {
                try
                {
                    PrepareProxy(ref _proxy);

                    result = _proxy.ActivateLicense(key, email);

                    if (result == IoloLicenseErrorCodes.NoError)
                    {
                        IoloLicenseStatus status;
                        int daysRemaining;
                        string statusEmail;
                        string statusKey;

                        // After a successful activation the status is read again, and its code
                        // replaces the activation result. An activation that returns NoError
                        // followed by a failed refresh therefore reports the refresh error.
                        result = _proxy.RefreshLicenseStatus(out status,
                            out daysRemaining,
                            out statusEmail,
                            out statusKey);

                        if (result == IoloLicenseErrorCodes.NoError)
                        {
                            IoloStatus = status;
                            this.DaysRemaining = daysRemaining;
                        }
                    }
                    
                }
                catch (Exception ex)
                {

                    _logger.Log(string.Format("Iolo Exception on IoloCommon.cs ActivateLicense {0}", ex.StackTrace),
                                                                   Category.Debug, Priority.High);
                    // Any exception from activation or the refresh reports ComError and leaves the
                    // cache unchanged.
                    result = IoloLicenseErrorCodes.ComError;   
                }
            }

            return result;
        }
    }
}
