/*
 * Checks the licence state when no licence service can be reached, and the premium button of an
 * OCC row. The constructor sets the plug-in host and registers a recording localization service.
 * It then registers the IoloCommon under test as ITalneniaCommon, so lookups of that interface
 * reach the same object; Dispose clears the static service.
 */
using System;
using System.Threading;
using CommonPluginBL.IoloCommomWCF;
using OneClickCareAPI;
using PELVOVANIntegrations.Tools;
using Tests.Shared;
using WelbeLio.App;
using WelbeLio.Localization;
using WelbeLio.PubSub;
using Xunit;

namespace CommonPlugin.Tests
{
    public class LicenceTests : IDisposable
    {
        private readonly IoloCommon _common;

        public LicenceTests()
        {
            AppCore.HostProcess = VCHostProcess.MiteVelPluginHost;
            AppCore.ApplicationService = new Services().Add<ILocalizationService>(new Recorder<ILocalizationService>().Instance);
            _common = new IoloCommon();
            ((Services)AppCore.ApplicationService).Add<ITalneniaCommon>(_common);
        }

        public void Dispose()
        {
            AppCore.ApplicationService = null;
        }

        // Job 5: without the licence service of VCAdmin the licence counts as not activated, so
        // the tools stay disabled and the upsell is offered.
        [Fact]
        public void UnreachableLicenceServiceMeansUnlicensed()
        {
            TalneniaLicenseStatus status;
            int days;
            string email, key;
            // With no service to call, the refresh returns ComError and still sets the status to
            // NotActivated.
            Assert.Equal(TalneniaLicenseErrorCodes.ComError, _common.RefreshLicenseStatus(out status, out days, out email, out key, false));
            Assert.Equal(TalneniaLicenseStatus.NotActivated, status);

            ITalneniaCommon licence = _common;
            Assert.Equal(TalneniaLicenseStatus.NotActivated, licence.TalneniaStatus);
            Assert.True(licence.ShowUpsell);
            Assert.False(licence.CanTalneniaRun);
        }

        // Job 5: an OCC premium row of an unlicensed user offers "Enable".
        [Fact]
        public void PremiumRowOfUnlicensedUserOffersEnable()
        {
            var row = new OCCItemWithCommand { OccItem = new OCCItem { Result = CheckResult.Information } };
            var published = new ManualResetEvent(false);
            row.PropertyChanged += (s, e) => { if (e.PropertyName == "PremiumButtonString") published.Set(); };

            // Reading the getter starts the work; its first value is not checked, and the test
            // waits up to 30 seconds for PropertyChanged of PremiumButtonString before reading
            // BadgeContents.
            var first = row.PremiumButtonString;
            Assert.True(published.WaitOne(30000));
            Assert.Equal(BadgeContentsEnum.Enable, row.BadgeContents);
        }
    }
}
