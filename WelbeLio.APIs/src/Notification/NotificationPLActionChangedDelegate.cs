/*
 * Passes problem items, all stamped with one trigger type, to subscribers.
 */
using System.Collections.Generic;

namespace WelbeLio.APIs.Notification
{
    public delegate void NotificationPLActionChangedDelegate(List<NotificationItemState> itemsState);
}
