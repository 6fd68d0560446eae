/*
 * Wraps a parameterless action as an ICommand whose availability combines an optional predicate
 * with a CommandLock. The lock's change notification is routed to CanExecuteChanged, so bound
 * controls query the command again. Execute re-checks CanExecute, so a call made while blocked or
 * refused does nothing.
 */
using System;
using System.Windows.Input;
using WelbeLio.StateManager;

namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// A command that runs a delegate. Given a lock type, the command cannot execute while a lock
    /// of that type is held in AppCore.StateManager.
    /// </summary>
    public class DelegateCommand : ICommand
    {
        private readonly Action _execute;
        /// <summary>
        /// Receives the raw command parameter, although the action itself ignores it.
        /// </summary>
        private readonly Func<object, bool> _canExecute;
        private readonly CommandLock _commandLock;

        public DelegateCommand(Action execute)
            : this(execute, null, LockType.None)
        {
        }

        public DelegateCommand(Action execute, Func<object, bool> canExecute)
            : this(execute, canExecute, LockType.None)
        {
        }

        public DelegateCommand(Action execute, LockType lockType)
            : this(execute, null, lockType)
        {
        }

        public DelegateCommand(Action execute, Func<object, bool> canExecute, LockType lockType)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
            // Each command gets its own CommandLock. Passing RaiseCanExecuteChanged lets lock
            // changes reach the bindings.
            _commandLock = new CommandLock(lockType, RaiseCanExecuteChanged);
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The lock is checked first, so the predicate is not called while the lock is held.
            return !_commandLock.IsBlocked() && (_canExecute == null || _canExecute(parameter));
        }

        public void Execute(object parameter)
        {
            // Guards direct calls as well as bound ones. A command invoked while locked or refused
            // returns without running.
            if (CanExecute(parameter))
            {
                _execute();
            }
        }

        private void RaiseCanExecuteChanged()
        {
            EventHandler handler = CanExecuteChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
