/*
 * Wraps an OCCItem for binding, adding a badge choice, a fix command and a localized premium
 * button label. Reading PremiumButtonString before initialization starts a background task that
 * resolves services, queries license status and picks the badge and label from that status and the
 * item's Result. Both are set through property setters, so bound views get PropertyChanged once
 * the task finishes; until then the getter returns the empty string. License refreshes run under
 * one static lock shared by all instances.
 */
using static WelbeLio.App.AppCore;
using WelbeLio.APIs;
using System;
using System.ComponentModel.Composition;
using System.Windows.Input;
using PELVOVANIntegrations.Tools;
using System.Threading.Tasks;
using WelbeLio.Localization;
using System.ComponentModel;

namespace OneClickCareAPI
{
    /// <summary>
    /// OCCItem with command
    /// </summary>
    public class OCCItemWithCommand : INotifyPropertyChanged
    {
        private OCCItem _occItem;
        private BadgeContentsEnum _badgeContents;
        private ICommand _fixThisCommand;
        
        /// <summary>
        /// Filled by composition when an ILaunchBrowser export exists; AllowDefault lets it stay
        /// null otherwise. It is used only when the first refresh reports Unknown.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;

        /// <summary>
        /// Constructor
        /// </summary>
        public OCCItemWithCommand()
        {
        }

        /// <summary>
        /// Badge Contents
        /// </summary>
        public BadgeContentsEnum BadgeContents
        {
            get { return _badgeContents; }
            set
            {
                _badgeContents = value;
                OnPropertyChanged("BadgeContents");
            }
        }

        /// <summary>
        /// Fix This Command
        /// </summary>
        public ICommand FixThisCommand
        {
            get { return _fixThisCommand; }
            set
            {
                _fixThisCommand = value;
            }
        }

        /// <summary>
        /// OCC Item
        /// </summary>
        public OCCItem OccItem
        {
            get { return _occItem; }
            set
            {
                _occItem = value;
                OnPropertyChanged("OccItem");
            }
        }

        /// <summary>
        /// Static, so refreshes from every instance of this class run one at a time.
        /// </summary>
        private static readonly object LockObject = new object();

        private ITalneniaCommon _iic = null;
        private ILocalizationService _localizationService = null;
        private string _buttonString = string.Empty;
        /// <summary>
        /// Set only at the end of GetPremButtonString, so each getter read before that starts
        /// another task.
        /// </summary>
        private bool _premiumButtonInitialized = false;

        /// <summary>
        /// Premium Button String
        /// </summary>
        public string PremiumButtonString
        {
            get
            {
                if (!_premiumButtonInitialized)
                {
                    // The task is not awaited; its outcome reaches callers only through the
                    // BadgeContents and PremiumButtonString change notifications.
                    var t = Task.Factory.StartNew(GetPremButtonString);
                }
                
                return _buttonString;
            }
            set
            {
                _buttonString = value;
                OnPropertyChanged("PremiumButtonString");
            }
        }

        /// <summary>
        /// Resolves both services on first use and keeps them for later calls, then maps license
        /// status to a badge and a localized label.
        /// </summary>
        private void GetPremButtonString()
        {
            if (_iic == null)
                _iic = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ITalneniaCommon>();

            if (_localizationService == null)
                _localizationService = WelbeLio.App.AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();

            // On failure this returns default(TalneniaLicenseStatus), which falls into whichever
            // branch that value matches.
            var status = GetTalneniaLicenseStatus();
            BadgeContentsEnum bce; string button;
            // Perpetual gives Renew; expired, expiring or Unknown give Fix or Optimize; any other
            // status gives Enable. Example: SubscriptionExpiring with Result Warning yields Fix
            // and key 08.50_LinkText_11c.
            if (status == TalneniaLicenseStatus.Perpetual)
            {
                bce = BadgeContentsEnum.Renew;
                button = (string)_localizationService.GetLocalizedResource(string.Empty, "08.50_LinkText_11d");
            }
            else if (status == TalneniaLicenseStatus.SubscriptionExpired || status == TalneniaLicenseStatus.SubscriptionExpiring || status == TalneniaLicenseStatus.Unknown)
            {
                // OccItem must already be set when this branch runs. Bad and ActionNeeded equal
                // Warning, so they also choose Fix.
                if (_occItem.Result == CheckResult.Warning)
                {
                    bce = BadgeContentsEnum.Fix;
                    button = (string)_localizationService.GetLocalizedResource(string.Empty, "08.50_LinkText_11c");
                }
                else
                {
                    bce = BadgeContentsEnum.Optimize;
                    button = (string)_localizationService.GetLocalizedResource(string.Empty, "08.50_LinkText_11a");
                }
            }
            else
            {
                bce = BadgeContentsEnum.Enable;
                button = (string)_localizationService.GetLocalizedResource(string.Empty, "08.50_LinkText_11b");
            }
            // Set before the setters fire, so handlers that read PremiumButtonString get the
            // cached value without starting a new task.
            _premiumButtonInitialized = true;
            BadgeContents = bce;
            PremiumButtonString = button;
        }

        /// <summary>
        /// Returns default(TalneniaLicenseStatus) when _iic is null, when the connection check
        /// fails or when any exception is thrown. The connect argument applies only to the first
        /// refresh.
        /// </summary>
        public TalneniaLicenseStatus GetTalneniaLicenseStatus(bool connect = false)
        {
            try
            {
                TalneniaLicenseStatus status = default(TalneniaLicenseStatus);
                string internalDescription;
                string publicDescription;
                int daysLeft;
             
                lock (LockObject)
                {

                    if (_iic != null)
                    {
                        _iic.RefreshLicenseStatus(out status, out daysLeft, out internalDescription, out publicDescription, connect);
                        // The retry always passes true for connect, and runs only after
                        // IsConnectionAllowed succeeds.
                        if (status == TalneniaLicenseStatus.Unknown)
                        {
                            // see if we can connect to the web
                            if (!_launchBrowser.IsConnectionAllowed(true, true))                            
                                return default(TalneniaLicenseStatus);

                            // if we can, try again
                            _iic.RefreshLicenseStatus(out status, out daysLeft, out internalDescription, out publicDescription, true);                            
                        }
                    }
                }
                // Still default(TalneniaLicenseStatus) when _iic is null.
                return status;
            }
            catch (Exception)
            {
                // Swallows failures from either refresh or from the connection check.
                return default(TalneniaLicenseStatus);
            }
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property Change event
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notify others property about the change
        /// </summary>
        /// <param name="propertyName">property Name</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
