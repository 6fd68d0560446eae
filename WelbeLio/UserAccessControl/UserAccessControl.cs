using System;
using System.ComponentModel.Composition;
using System.Security.Principal;
using Microsoft.Win32;

namespace WelbeLio.UserAccessControl
{
    /// <summary>
    /// User Account Control state, read from the system policy key.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserAccessControl
    {
        private const string PolicyKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Policies\System";

        /// <summary>
        /// True when EnableLUA is 0.
        /// </summary>
        public bool IsUACDisabled()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(PolicyKey, false))
            {
                object value = key == null ? null : key.GetValue("EnableLUA");
                return value != null && Convert.ToInt32(value) == 0;
            }
        }

        /// <summary>
        /// True when UAC is on and the process does not run elevated, so an elevating action
        /// shows the shield.
        /// </summary>
        public bool RequireUACShield()
        {
            WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            return !IsUACDisabled() && !principal.IsInRole(WindowsBuiltInRole.Administrator);
        }
    }
}
