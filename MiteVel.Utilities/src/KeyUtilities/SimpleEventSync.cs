using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;

namespace MiteVel.Utilities.KeyUtilities
{
    /// <summary>
    /// Named manual-reset events shared between the suite's processes.
    /// </summary>
    public static class SimpleEventSync
    {
        /// <summary>
        /// Opens the named event, or creates it unsignalled so that every user may wait on it and
        /// set it; null when it can be neither opened nor created.
        /// </summary>
        public static EventWaitHandle GetEventHandle(string eventName)
        {
            try
            {
                return EventWaitHandle.OpenExisting(eventName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
            }
            catch
            {
                return null;
            }

            try
            {
                EventWaitHandleSecurity security = new EventWaitHandleSecurity();
                security.AddAccessRule(new EventWaitHandleAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                    EventWaitHandleRights.Synchronize | EventWaitHandleRights.Modify, AccessControlType.Allow));
                bool createdNew;
                return new EventWaitHandle(false, EventResetMode.ManualReset, eventName, out createdNew, security);
            }
            catch
            {
                return null;
            }
        }
    }
}
