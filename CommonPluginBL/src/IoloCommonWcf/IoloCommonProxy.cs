/*
 * Provides a named-pipe WCF client for the license contract, aimed at the same endpoint the
 * generic host publishes. Four operations pass straight through to the channel. The status and
 * flag members throw NotSupportedException, and their setters discard values. WaitForWcf is how
 * callers get an opened instance.
 */
using System.ServiceModel;
using PELVOVANIntegrations.Tools;
using IIoloCommon = PELVOVANIntegrations.Tools.ITalneniaCommon;
using IoloLicenseStatus = PELVOVANIntegrations.Tools.TalneniaLicenseStatus;
using IoloLicenseErrorCodes = PELVOVANIntegrations.Tools.TalneniaLicenseErrorCodes;
using IoloLicenseSource = PELVOVANIntegrations.Tools.TalneniaLicenseSource;
using WelbeLio.WcfHelper;
using CommonPluginBL.IoloCommomWCF;

namespace CommonPluginBL.IoloCommonWcf
{
    public class IoloCommonProxy : ClientBase<IIoloCommon>, IIoloCommon
    {
        /// <summary>
        /// Both timeouts are TimeSpan.MaxValue, so a send or a receive never times out and a call
        /// waits until the service answers or the channel fails.
        /// </summary>
        public IoloCommonProxy()
            : base(new NetNamedPipeBinding() { ReceiveTimeout = System.TimeSpan.MaxValue, SendTimeout = System.TimeSpan.MaxValue }, AbstractWcfHost<IoloCommon, IIoloCommon>.EndpointAddress())
        {
        }

        public static bool WaitForWcf(ref IoloCommonProxy instance)
        {
            bool r = false;
            int i;
            // The passed instance is always replaced, so callers get a fresh proxy whatever state
            // theirs was in.
            instance = new IoloCommonProxy();
            // Up to 50 attempts one second apart, about 50 seconds in all. For example, success on
            // the third try leaves i at 2 and returns true.
            for (i = 0; i < 50; i++)
            {
                try
                {
                    instance.Open();
                }
                catch
                {
                    // A failed Open leaves the channel unusable, so it is aborted and a new proxy
                    // is tried. After the last failure the caller gets an unopened proxy and
                    // false.
                    instance.Abort();
                    instance = new IoloCommonProxy();
                    System.Threading.Thread.Sleep(1000);
                    continue;
                }
                break;
            }
            if (i != 50)
            {
                r = true;
            }
            return r;
        }

        public IoloLicenseErrorCodes RefreshLicenseStatus(out IoloLicenseStatus status, out int daysRemaining, out string email, out string key, bool canConnectToInternet = false)
        {
            return Channel.RefreshLicenseStatus(out status, out daysRemaining, out email, out key, canConnectToInternet);
        }

        public IoloLicenseErrorCodes ActivateLicense(string key, string email)
        {
            return Channel.ActivateLicense(key, email);
        }

        public void DisplayUpsellOrLicenseMaintenancePage(IoloLicenseStatus reason, IoloLicenseSource source, string UICulture)
        {
            Channel.DisplayUpsellOrLicenseMaintenancePage(reason, source, UICulture);
        }

        public void ReleaseIoloObjects()
        {
            Channel.ReleaseIoloObjects();
        }

        public bool CanIoloRun
        {
            // IoloCommon answers these members from its own cache and calls only the four
            // forwarding operations on its proxy.
            get { throw new System.NotSupportedException(); }
        }

        public bool UACAccepted
        {
            get { throw new System.NotSupportedException(); }
        }

        public void ShowLicenseWarnings()
        {
            throw new System.NotSupportedException();
        }

        public bool ShowUpsell
        {
            get { throw new System.NotSupportedException(); }
        }

        public bool CanTalneniaRun
        {
            get { throw new System.NotSupportedException(); }
        }

        public IoloLicenseStatus TalneniaStatus
        {
            get { throw new System.NotSupportedException(); }
            set { }
        }

        public IoloLicenseStatus IoloStatus
        {
            get
            {
                throw new System.NotSupportedException();
            }
            set
            {
                
            }
        }
    }
}
