/*
 * Tells whether the current Windows identity is a guest; MEF shares one instance as
 * IUserAccountCheck.
 */
using System.ComponentModel.Composition;
using System.Security.Principal;

namespace WelbeLio.UserAccountCheck
{
    [Export(typeof(IUserAccountCheck))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class UserAccountInfo : IUserAccountCheck
    {
        public bool IsGuestAccount()
        {
            try
            {
                WindowsIdentity identity = WindowsIdentity.GetCurrent();
                return identity.IsGuest || new WindowsPrincipal(identity).IsInRole(WindowsBuiltInRole.Guest);
            }
            catch
            {
                // If the identity cannot be read, the answer is not a guest.
                return false;
            }
        }
    }
}
