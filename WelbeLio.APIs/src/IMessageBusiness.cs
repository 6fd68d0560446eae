using System.Collections.ObjectModel;

namespace WelbeLio.APIs
{
    /// <summary>
    /// The message center: message lists for the views, read state, delete, new-message check.
    /// </summary>
    public interface IMessageBusiness
    {
        void GetMessages(ref ObservableCollection<MessageDetail> details, params MessageType[] types);

        bool UpdateMessageState(MessageDetail message);

        void DeletePLMessage(MessageDetail messageDetail);
    }
}
