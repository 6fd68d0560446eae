using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using WelbeLio.APIs;
using WelbeLio.BaseClasses;

namespace AboutPELVOVANHubPL.ViewModel
{
    /// <summary>
    /// The tips and tricks (hot topic) messages of the message part. Opening one marks it read and
    /// opens its link in the browser.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TipsAndTricksViewModel : BaseViewModel
    {
        private readonly IMessageBusiness _messageBusiness;
        private readonly ILaunchBrowser _launchBrowser;
        private ObservableCollection<MessageDetail> _messages;

        [ImportingConstructor]
        public TipsAndTricksViewModel(IMessageBusiness messageBusiness, ILaunchBrowser launchBrowser)
        {
            _messageBusiness = messageBusiness;
            _launchBrowser = launchBrowser;
            OpenMessageCommand = new DelegateCommand<MessageDetail>(OpenMessage);
        }

        public ObservableCollection<MessageDetail> Messages
        {
            get { return _messages; }
            set { Set("Messages", ref _messages, value); }
        }

        public DelegateCommand<MessageDetail> OpenMessageCommand { get; private set; }

        /// <summary>
        /// Reads the messages again; the message part hands back its own list, which it keeps
        /// current as messages are read.
        /// </summary>
        public void LoadMessages()
        {
            ObservableCollection<MessageDetail> messages = null;
            _messageBusiness.GetMessages(ref messages, MessageType.TipsAndTricks);
            Messages = messages;
        }

        private void OpenMessage(MessageDetail message)
        {
            _messageBusiness.UpdateMessageState(message);
            if (!string.IsNullOrEmpty(message.LinkUrl) && _launchBrowser.IsConnectionAllowed(true, true))
            {
                _launchBrowser.LaunchBrowser(message.LinkUrl);
            }
        }
    }
}
