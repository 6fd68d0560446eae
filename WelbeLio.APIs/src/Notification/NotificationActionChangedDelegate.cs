/*
 * Host event signature carrying only how the toast ended, with no items.
 */
namespace WelbeLio.APIs.Notification
{
    public delegate void NotificationActionChangedDelegate(ActionTriggerType triggerType);
}
