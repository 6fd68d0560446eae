/*
 * How a toast ended; the close button reports Dismissed.
 */
namespace WelbeLio.APIs.Notification
{
    public enum ActionTriggerType
    {
        Unknown = 0,
        UserClosed = 1,
        Dismissed = 2
    }
}
