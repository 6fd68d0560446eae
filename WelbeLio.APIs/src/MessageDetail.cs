using System;

namespace WelbeLio.APIs
{
    /// <summary>
    /// One message of the message center as stored in Message.xml.
    /// </summary>
    public class MessageDetail
    {
        public Guid Id { get; set; }

        public DateTime Recieved { get; set; }

        public MessageType MessageType { get; set; }

        public string Message { get; set; }

        public MessageLevel Level { get; set; }

        public bool Archive { get; set; }

        public bool Read { get; set; }

        public string LinkUrl { get; set; }

        public string VUMsgId { get; set; }
    }
}
