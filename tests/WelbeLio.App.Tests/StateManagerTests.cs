/*
 * Checks two kinds of exclusion in StateManager: the MEF container lock, held by one owner object
 * at a time and released by passing null, and typed locks released by lock type.
 */
using WelbeLio.StateManager;
using Xunit;

namespace WelbeLio.App.Tests
{
    public class StateManagerTests
    {
        [Fact]
        public void MEF_container_lock_keeps_a_second_loader_out_until_released()
        {
            var stateManager = new WelbeLio.StateManager.StateManager();
            object shell = new object(), tray = new object();

            Assert.True(stateManager.LockMEFContainer(shell));
            // While the lock is held, its wait handle is not signaled, so a zero-timeout wait
            // fails at once.
            Assert.False(stateManager.MEFContainerLock.WaitOne(0));
            Assert.False(stateManager.LockMEFContainer(tray));

            stateManager.LockMEFContainer(null);

            Assert.True(stateManager.MEFContainerLock.WaitOne(0));
            Assert.True(stateManager.LockMEFContainer(tray));
        }

        [Fact]
        public void A_held_lock_refuses_a_second_request_until_released()
        {
            var stateManager = new WelbeLio.StateManager.StateManager();

            Assert.True(stateManager.RequestLock(this, LockType.SelfUpdate));
            Assert.False(stateManager.RequestLock(new object(), LockType.SelfUpdate));
            // The asserts require lock types to overlap: holding SelfUpdate makes UpdatingApp
            // report locked, and releasing SmartUpdateLock clears SelfUpdate.
            Assert.True(stateManager.IsLocked(LockType.UpdatingApp));

            stateManager.ReleaseLock(LockType.SmartUpdateLock);

            Assert.False(stateManager.IsLocked(LockType.SelfUpdate));
        }
    }
}
