/*
 * Reads the license status lazily through RefreshLicenseStatus, caches it, and derives from it
 * whether the tool may run and whether to show the upsell. Each Talnenia-named member forwards to
 * its Iolo-named counterpart, so both share one cache.
 */
using PELVOVANIntegrations.Tools;

namespace JalreZa.IoloCommonWcf
{
    public partial class IoloCommonImpl
    {
        private bool _refreshedLicense;
        private TalneniaLicenseStatus _ioloStatus;

        public TalneniaLicenseStatus IoloStatus
        {
            get
            {
                // Only the first read refreshes; later reads return the cached value.
                if (!_refreshedLicense)
                {
                    TalneniaLicenseStatus status;
                    int daysRemaining;
                    string email;
                    string key;
                    RefreshLicenseStatus(out status, out daysRemaining, out email, out key);
                    _ioloStatus = status;
                    _refreshedLicense = true;
                }
                return _ioloStatus;
            }
            // Setting also marks the cache as filled, so no refresh happens afterwards.
            set
            {
                _ioloStatus = value;
                _refreshedLicense = true;
            }
        }

        public TalneniaLicenseStatus TalneniaStatus
        {
            get { return IoloStatus; }
            set { IoloStatus = value; }
        }

        public bool CanIoloRun
        {
            get
            {
                // Running is allowed only in these three trial states; any other status gives
                // false.
                return IoloStatus == TalneniaLicenseStatus.Trial
                    || IoloStatus == TalneniaLicenseStatus.TrialAboutToExpire
                    || IoloStatus == TalneniaLicenseStatus.TrialGrace;
            }
        }

        public bool CanTalneniaRun
        {
            get { return CanIoloRun; }
        }

        public bool UACAccepted
        {
            get { return true; }
        }

        public bool ShowUpsell
        {
            get { return IoloStatus == TalneniaLicenseStatus.NotRegistered; }
        }
    }
}
