using System;
using System.ComponentModel.Composition;
using System.ServiceModel;
using WelbeLio.App;
using WelbeLio.WcfHelper;

namespace WelbeLio.WcfLocalization
{
    /// <summary>
    /// Hands the UI culture to the admin host: in the admin host itself it is applied at once,
    /// elsewhere it is sent over the admin host's pipe. The admin host may not be running yet, so
    /// a failed send is dropped.
    /// </summary>
    [Export(typeof(ILocalizationVCAdminServiceContract))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class LocalizationVCAdminProxy : ILocalizationVCAdminServiceContract
    {
        public void SetUICultureInfo(string cultureName)
        {
            if (AppCore.HostProcess == VCHostProcess.VCAdmin)
            {
                new LocalizationVCAdminService().SetUICultureInfo(cultureName);
                return;
            }

            var factory = new ChannelFactory<ILocalizationVCAdminServiceContract>(new NetNamedPipeBinding(),
                AbstractWcfHost<LocalizationVCAdminService, ILocalizationVCAdminServiceContract>.EndpointAddress());
            try
            {
                ILocalizationVCAdminServiceContract channel = factory.CreateChannel();
                channel.SetUICultureInfo(cultureName);
                ((IClientChannel)channel).Close();
                factory.Close();
            }
            catch (Exception)
            {
                factory.Abort();
            }
        }
    }
}
