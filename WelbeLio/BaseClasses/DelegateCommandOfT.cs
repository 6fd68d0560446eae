/*
 * Works like the parameterless command but passes the command parameter, cast to T, to both the
 * predicate and the action. The cast runs on every CanExecute and Execute call, so a parameter of
 * the wrong type throws InvalidCastException from either.
 */
using System;
using System.Windows.Input;
using WelbeLio.StateManager;

namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// A command that runs a delegate with the command parameter. Given a lock type, the command
    /// cannot execute while a lock of that type is held in AppCore.StateManager.
    /// </summary>
    public class DelegateCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;
        private readonly CommandLock _commandLock;

        public DelegateCommand(Action<T> execute)
            : this(execute, null, LockType.None)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute)
            : this(execute, canExecute, LockType.None)
        {
        }

        public DelegateCommand(Action<T> execute, LockType lockType)
            : this(execute, null, lockType)
        {
        }

        public DelegateCommand(Action<T> execute, Func<T, bool> canExecute, LockType lockType)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
            _commandLock = new CommandLock(lockType, RaiseCanExecuteChanged);
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter)
        {
            // The lock is checked first, so while blocked the parameter is never cast and a
            // mismatched parameter does not throw here.
            return !_commandLock.IsBlocked() && (_canExecute == null || _canExecute(Cast(parameter)));
        }

        public void Execute(object parameter)
        {
            if (CanExecute(parameter))
            {
                // The parameter is cast twice, once inside CanExecute and once here.
                _execute(Cast(parameter));
            }
        }

        /// <summary>
        /// Null becomes default(T): null for reference types, and 0 or false for value types, so a
        /// null parameter for DelegateCommand&lt;int&gt; arrives as 0. A boxed value must unbox to
        /// exactly T or its nullable form. A boxed int given to DelegateCommand&lt;long&gt; throws.
        /// </summary>
        private static T Cast(object parameter)
        {
            return parameter == null ? default(T) : (T)parameter;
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
