/*
 * Carries one notification's data. Utility writes each field as an XML attribute during quiet time
 * and rebuilds the object from those attributes later, with ItemsState stored as child ProblemItem
 * elements.
 */
using System;
using System.Collections.Generic;
using WelbeLio.APIs;
using WelbeLio.APIs.Notification;

namespace NotificationBL
{
    public class NotificationInformation
    {
        public string NotificationAPI { get; set; }
        public bool VaioGateFlag { get; set; }
        /// <summary>
        /// Reads and writes VaioGateFlag, so both names share one value; only VaioGateFlag is
        /// written to XML.
        /// </summary>
        public bool PelvovanGateFlag { get { return VaioGateFlag; } set { VaioGateFlag = value; } }
        public string Notification { get; set; }
        public string Action { get; set; }
        public NotificationType Type { get; set; }
        public ToastDuration Duration { get; set; }
        public string Description { get; set; }
        public List<NotificationItemState> ItemsState { get; set; }
        public bool Displayed { get; set; }
        public NotifyType NotifyTp { get; set;}
    }
}
