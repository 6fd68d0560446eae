using System;
using System.Collections.Generic;
using System.Threading;

namespace WelbeLio.StateManager
{
    /// <summary>
    /// The process's locks. A lock of each type has at most one holder; RequestLock fails while
    /// the type is held. The MEF container lock serialises the hosts that add plug-ins to the
    /// container: MEFContainerLock is signalled while nobody holds it.
    /// </summary>
    public class StateManager
    {
        private readonly object _sync = new object();
        private readonly Dictionary<LockType, object> _locks = new Dictionary<LockType, object>();
        private readonly ManualResetEvent _mefContainerLock = new ManualResetEvent(true);
        private object _mefContainerOwner;

        internal static event EventHandler LocksChanged;

        public WaitHandle MEFContainerLock
        {
            get { return _mefContainerLock; }
        }

        public bool RequestLock(object owner, LockType lockType)
        {
            if (lockType == LockType.None)
                return true;

            lock (_sync)
            {
                if (_locks.ContainsKey(lockType))
                    return false;

                _locks[lockType] = owner;
            }

            OnLocksChanged();
            return true;
        }

        public bool IsLocked(LockType lockType)
        {
            lock (_sync)
            {
                return _locks.ContainsKey(lockType);
            }
        }

        public void ReleaseLock(LockType lockType)
        {
            bool released;
            lock (_sync)
            {
                released = _locks.Remove(lockType);
            }

            if (released)
                OnLocksChanged();
        }

        /// <summary>
        /// Takes the MEF container lock for owner, or releases it when owner is null. Gives false
        /// when another owner holds it.
        /// </summary>
        public bool LockMEFContainer(object owner)
        {
            lock (_sync)
            {
                if (owner == null)
                {
                    _mefContainerOwner = null;
                    _mefContainerLock.Set();
                    return true;
                }

                if (_mefContainerOwner != null && !ReferenceEquals(_mefContainerOwner, owner))
                    return false;

                _mefContainerOwner = owner;
                _mefContainerLock.Reset();
                return true;
            }
        }

        private static void OnLocksChanged()
        {
            EventHandler handler = LocksChanged;
            if (handler != null)
                handler(null, EventArgs.Empty);
        }
    }
}
