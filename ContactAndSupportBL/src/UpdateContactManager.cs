using System;
using System.ComponentModel.Composition;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using WelbeLio.APIs;
using static WelbeLio.App.AppCore;

namespace ContactAndSupportBL
{
    /// <summary>
    /// UpdateManager. Manager of update Support Xml file.
    /// </summary>
    public class UpdateContactManager
    {
        private EventWaitHandle _eventHandleNet;

        /// <summary>
        /// EventHandleNET.
        /// </summary>
        public EventWaitHandle EventHandleNet
        {
            get { return _eventHandleNet; }
            set { _eventHandleNet = value; }
        }

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IHttpUpdate _httpUpdate;

        /// <summary>
        /// UpdateContactManager.A manager used to update Support.xml file.
        /// </summary>
        public UpdateContactManager()
        {
            if (this._httpUpdate == null)
            {
                this._httpUpdate = ApplicationService.GetInstanceOf<IHttpUpdate>();
            }

            bool wasCreated = false;
            _eventHandleNet = this.GetEventHandle(@"Global\UpdateContactEvent", out wasCreated);
            if (null != _eventHandleNet)
            {
                _eventHandleNet.Reset();
            }
        }

        /// <summary>
        /// Determin whether there are new versions
        /// </summary>
        /// <returns>True:new versions false:no new versions </returns>
        public bool CheckNewContactXml()
        {
            bool _availabe = false;
            if (_httpUpdate != null)
            {
                _availabe = _httpUpdate.GetAvailableInformation(PatchCategory.SUPPORT_CONTACT);
            }

            return _availabe;
        }

        /// <summary>
        /// Update local Support.xml file with new Support.xml.
        /// </summary>
        public void UpdateLoaclXml()
        {
            if (_httpUpdate != null)
            {
                _httpUpdate.CopyFile();
            }
        }

        /// <summary>
        /// Download new Support.xml.
        /// </summary>
        /// <returns>True for success, false for error.</returns>
        public bool DownlaodContactXml()
        {
            bool downloadFlag = false;
            if (_httpUpdate != null)
            {
                _httpUpdate.ExecuteUpdate();
                downloadFlag = _httpUpdate.ExtractFile();
            }

            return downloadFlag;
        }

        private string GenerateSID()
        {
            var str = string.Empty;

            var si = new SecurityIdentifier(WellKnownSidType.WorldSid, null);
            var ntAccount = si.Translate(typeof(NTAccount)) as NTAccount;
            str = ntAccount.ToString();

            return str;
        }
        private EventWaitHandle OpenEventAgain(string user, string ewhName, out bool wasCreated)
        {
            EventWaitHandle wh = null;
            wasCreated = false;

            try
            {
                var es = new EventWaitHandleSecurity();

                var denyRule = new EventWaitHandleAccessRule(user, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                es.AddAccessRule(denyRule);

                var allowRule = new EventWaitHandleAccessRule(user, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions, AccessControlType.Allow);
                es.AddAccessRule(allowRule);

                wh = new EventWaitHandle(false, EventResetMode.ManualReset, ewhName, out wasCreated, es);
            }
            catch
            {
                wh = null;
            }

            return wh;
        }
        private EventWaitHandle GetEventHandle(string ewhName, out bool isCreated)
        {
            EventWaitHandle wh = null;

            // Event handle has been created when the permission of one user is denied, not any user could open this handle 
            // except the creater user who denied the other's right.
            var notExists = false;
            var accessDenied = false;
            var created = false;
            try
            {
                wh = EventWaitHandle.OpenExisting(ewhName);
            }
            catch (WaitHandleCannotBeOpenedException)
            {
                notExists = true;
            }
            catch (UnauthorizedAccessException)
            {
                accessDenied = true;
            }

            var user = GenerateSID();

            if (notExists)
            {
                wh = OpenEventAgain(user, ewhName, out created);
            }
            else if (accessDenied)
            {
                // Login user was denied this event handle but it exists ,try to clear the Denied access of current user.
                try
                {
                    // 1. Obtain current user permission to ChangePermission through calling up OpenExisting.
                    wh = EventWaitHandle.OpenExisting(ewhName, EventWaitHandleRights.ReadPermissions | EventWaitHandleRights.ChangePermissions);
                    var es = wh.GetAccessControl();

                    // 2. Remove the access rule which denies it.
                    var rule = new EventWaitHandleAccessRule(user, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Deny);
                    es.RemoveAccessRule(rule);

                    // 3. Add an allowed accessing rule for current user.
                    rule = new EventWaitHandleAccessRule(user, EventWaitHandleRights.Modify | EventWaitHandleRights.Synchronize, AccessControlType.Allow);
                    es.AddAccessRule(rule);

                    // 4. Set the access control.
                    wh.SetAccessControl(es);

                    // 5. Recall the OpenExisting to open the handle in order you can work on it.
                    wh = EventWaitHandle.OpenExisting(ewhName);
                }
                catch (UnauthorizedAccessException)
                {
                    wh = null;
                }
                catch
                {
                }
            }

            // flag of new create handle
            isCreated = created;

            return wh;
        }
    }
}
