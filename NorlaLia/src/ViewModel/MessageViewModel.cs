using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using WelbeLio.APIs;
using WelbeLio.App;
using WelbeLio.BaseClasses;
using WelbeLio.Plugins;
using WelbeLio.PubSub;

namespace NorlaLia.ViewModel
{
    /// <summary>
    /// The message page: the important messages of the message part, with its entry that sums up
    /// the tips and tricks. Opening an entry marks it read; the summary opens the tips and tricks
    /// page, another entry with a link opens the link in the browser. The message part's
    /// "RefreshMessagePage" reads the list again.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MessageViewModel : BaseViewModel
    {
        private const string TIPS_AND_TRICKS_LINK = "TipsAndTricks";
        private const string TIPS_AND_TRICKS_VIEW = "TipsAndTricksView";
        private const string REFRESH_MESSAGE_PAGE = "RefreshMessagePage";

        private readonly IMessageBusiness _messageBusiness;
        private readonly ILaunchBrowser _launchBrowser;
        private ObservableCollection<MessageDetail> _messages;

        [ImportingConstructor]
        public MessageViewModel(IMessageBusiness messageBusiness, ILaunchBrowser launchBrowser)
        {
            _messageBusiness = messageBusiness;
            _launchBrowser = launchBrowser;
            OpenMessageCommand = new DelegateCommand<MessageDetail>(OpenMessage);
            DeleteMessageCommand = new DelegateCommand<MessageDetail>(_messageBusiness.DeletePLMessage);
            CrossModuleCommunication<RefreshMessageXME>.Subscribe(OnRefreshMessage, DispatchThread.UIThread);
        }

        public ObservableCollection<MessageDetail> Messages
        {
            get { return _messages; }
            set { Set("Messages", ref _messages, value); }
        }

        public DelegateCommand<MessageDetail> OpenMessageCommand { get; private set; }

        public DelegateCommand<MessageDetail> DeleteMessageCommand { get; private set; }

        /// <summary>
        /// Reads the messages again; the message part hands back its own list, which it keeps
        /// current as messages are read or deleted.
        /// </summary>
        public void LoadMessages()
        {
            ObservableCollection<MessageDetail> messages = null;
            _messageBusiness.GetMessages(ref messages, MessageType.ImportantInformation);
            Messages = messages;
        }

        private void OnRefreshMessage(RefreshMessageXME xme)
        {
            if (xme.EventTarget == REFRESH_MESSAGE_PAGE)
            {
                LoadMessages();
            }
        }

        private void OpenMessage(MessageDetail message)
        {
            _messageBusiness.UpdateMessageState(message);
            if (message.LinkUrl == TIPS_AND_TRICKS_LINK)
            {
                AppCore.ApplicationService.GetInstanceOf<IPlugin, IPluginMetadata>(TIPS_AND_TRICKS_VIEW).Value.NavigateToView();
            }
            else if (!string.IsNullOrEmpty(message.LinkUrl) && _launchBrowser.IsConnectionAllowed(true, true))
            {
                _launchBrowser.LaunchBrowser(message.LinkUrl);
            }
        }
    }
}
