/*
 * Defines a synchronization object derived from BaseSynchronizationObject that adds no state or
 * behaviour of its own.
 */
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.Logger;

namespace Solution.PowerShellBL.Scripts
{
    public class GenericScheduledSynchronizationObject : BaseSynchronizationObject
    {
        public GenericScheduledSynchronizationObject(BaseAction action)
        {

        }
    }
}
