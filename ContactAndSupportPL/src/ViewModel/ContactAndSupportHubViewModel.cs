/*
 * Drives the hub page and shows a progress indicator until the contacts data is reported as
 * loaded. The constructor asks another module whether loading is already done, through a callback
 * that sets a static flag. It also subscribes to the load-completed message with background
 * dispatch. Either path hides the indicator. The message path also reruns OnImportsSatisfied under
 * a static lock, which returns early once HubItems has entries.
 */
#region

using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.PubSub;

#endregion

namespace ContactAndSupportPL.ViewModel {
    #region

    #endregion

    [Export]
    public class ContactAndSupportHubViewModel : BaseHubViewModel, INotifyPropertyChanged {
        #region properties

        [Import]
        private ILocalizationService _localizationService;

        public string FilterPluginTitle {
            get { return _localizationService.GetLocalizedResource("ContactAndSupport", "06.H_PageTitle_C").ToString(); }
        }

        public string FilterPluginDescription {
            get { return _localizationService.GetLocalizedResource("ContactAndSupport", "06.H_IntroText_1").ToString(); }
        }

        private Visibility _hidden = Visibility.Visible;

        public Visibility Hidden {
            get { return _hidden; }
            set {
                _hidden = value;
                if (PropertyChanged != null) {
                    PropertyChanged(this, new PropertyChangedEventArgs("Hidden"));
                }
            }
        }

        /// <summary>
        /// Static, so a completed load seen by one instance also hides the indicator for any
        /// instance created later.
        /// </summary>
        private static bool ContactsXMLParseCompleted { get; set; }

        private static object _loadHubLocker = new object();

        #endregion

        #region events

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region call back actions

        private readonly System.Action<CrossModuleCallbackData[]> QueryLoadContactsInfoAction = replyData => {
            // Loading counts as done only when there is at least one reply and the first reply's
            // PluginReply is true. Null or empty replies leave the flag unchanged.
            if (null != replyData && replyData.Length > 0 && (bool)replyData[0].PluginReply) {
                ContactsXMLParseCompleted = true;
            }
        };

        #endregion
        #region constructor

        public ContactAndSupportHubViewModel()
            : base("CONTACT_AND_SUPPORT") {
            Hidden = Visibility.Visible;

            var queryLoadContactsInfoXME = new QueryLoadContactsInfoXME { EventTarget = "contactsinfoloaded" };
            CrossModuleCommunication<QueryLoadContactsInfoXME>.Ask(queryLoadContactsInfoXME, QueryLoadContactsInfoAction);
            // Checked right after Ask returns. If the reply has not set the flag by then, the
            // subscription below is what hides the indicator.
            if (ContactsXMLParseCompleted) {
                Hidden = Visibility.Hidden;
            }

            CrossModuleCommunication<LoadContactsInfoParametersXME>.Subscribe(LoadCompletedContactsInfo, DispatchThread.Background);
        }
        #endregion

        #region Internal methods
        public void LoadCompletedContactsInfo(LoadContactsInfoParametersXME xme) {
            // Messages for other targets are ignored. The target string must match the one sent in
            // the constructor's query.
            if (xme.EventTarget.Equals("contactsinfoloaded")) {
                HiddenProgressIndicator();
            }
        }

        public void HiddenProgressIndicator() {
            lock (_loadHubLocker) {
                Hidden = Visibility.Hidden;
                OnImportsSatisfied();
            }
        }
        #endregion
        #region override methods
        public override void OnImportsSatisfied() {
            // We don't need to do this tricky method when we already have hub items in HubItems. 
            if (this.HubItems.Count > 0) return;
            base.OnImportsSatisfied();
        }
        #endregion
    }
}
