using System.Runtime.Serialization;

namespace WelbeLio.APIs.Notification
{
    /// <summary>
    /// One problem shown in a notification and how the user left it.
    /// </summary>
    [DataContract]
    public class NotificationItemState
    {
        [DataMember]
        public string ProblemId { get; set; }

        [DataMember]
        public string ProblemTitle { get; set; }

        [DataMember]
        public ActionTriggerType TriggerType { get; set; }
    }
}
