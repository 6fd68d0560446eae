/*
 * Lists the kinds of contact page the contact view model can be set to. Each contact view assigns
 * one member to the model's ContactViewType before binding to it, and QRCode sits in a separate
 * group.
 */
#region

using System.ComponentModel.Composition;
using System.Windows;
using ContactAndSupportAPI;
using WelbeLio;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using WelbeLio.PubSub;
using WelbeLio.APIs;

#endregion

namespace ContactAndSupportPL.ViewModel {
    #region

    #endregion

    public enum ContactType {
        #region Contact

        ContactSony,
        OnTheWeb,
        SonyPartners,
        MyVAIO,
        SonyCenter,
        PremiumServices,
        SonyPartner,

        #endregion
        #region Contact and Support

        QRCode,

        #endregion
    }
}
