/*
 * Ties a command to one lock type of the state manager. IsBlocked asks AppCore.StateManager afresh
 * on each call. A subscription to the static LocksChanged event calls back the owning command's
 * notifier.
 */
using System;
using System.Windows.Threading;
using WelbeLio.App;
using WelbeLio.StateManager;

namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// The lock a DelegateCommand waits on; tells the command when locks change, on the UI
    /// dispatcher when one is set.
    /// </summary>
    internal class CommandLock
    {
        private readonly LockType _lockType;
        private readonly Action _locksChanged;

        public CommandLock(LockType lockType, Action locksChanged)
        {
            _lockType = lockType;
            _locksChanged = locksChanged;

            // LockType.None never subscribes, so such a command is never blocked by a lock and
            // never notified of lock changes.
            if (_lockType != LockType.None)
            {
                WelbeLio.StateManager.StateManager.LocksChanged += OnLocksChanged;
            }
        }

        public bool IsBlocked()
        {
            var stateManager = AppCore.StateManager;
            // A null state manager counts as unlocked.
            return _lockType != LockType.None && stateManager != null && stateManager.IsLocked(_lockType);
        }

        private void OnLocksChanged(object sender, EventArgs e)
        {
            var dispatcher = AppCore.UIDispatcher;
            // Runs the callback inline when no dispatcher is set or when already on its thread.
            // Otherwise the callback is queued asynchronously, so whoever raises the event does
            // not wait for the UI.
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                _locksChanged();
            }
            else
            {
                dispatcher.BeginInvoke(DispatcherPriority.Normal, _locksChanged);
            }
        }
    }
}
