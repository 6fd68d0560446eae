/*
 * Provides property-change notification and a base object that tracks an asynchronous task. The
 * sync object carries a title, results, collected exceptions and a feedback type. It raises
 * Started and Completed and forwards Abort to an overridable AbortTask. Completed remembers that
 * it has fired, so a handler attached after completion still runs once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace Solution.ServiceCore.Synchronization
{
    [Serializable]
    public abstract class Observable : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // null check and the call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    [Serializable]
    public abstract class BaseSynchronizationObject : Observable
    {
        public delegate void SynchronizationEventHandler(BaseSynchronizationObject sync);

        public string TaskTitle { get; set; }

        public event SynchronizationEventHandler Started;

        private readonly object _completedLock = new object();
        private SynchronizationEventHandler _completed;
        private bool _completedRaised;

        public event SynchronizationEventHandler Completed
        {
            add
            {
                bool raised;
                lock (_completedLock)
                {
                    _completed += value;
                    raised = _completedRaised;
                }
                // The late handler is invoked outside the lock. A handler added after
                // RaiseCompleted took its snapshot is called here instead, so it runs exactly
                // once.
                if (raised)
                    value(this);
            }
            remove
            {
                lock (_completedLock)
                {
                    _completed -= value;
                }
            }
        }

        /// <summary>
        /// Gets a collection of exceptions that occured while executing or cancelling a task
        /// </summary>
        public Exception[] Exceptions
        {
            get
            {
                // Returns a copy, so callers cannot change the internal list. The setter replaces
                // the contents; a null value clears the list and then AddRange throws.
                return _exceptions.ToArray();
            }
            set
            {
                _exceptions.Clear();
                _exceptions.AddRange(value);
            }
        }

        /// <summary>
        /// Gets or sets the results retrieved when a sync object completes its task
        /// </summary>
        public object[] Results { get; set; }

        public Types.InferenceEngine.Enums.FeedbackType FeedbackDetecting { get; set; }

        public bool DidNotRun { get; set; }

        protected virtual void AbortTask() { }

        public void Abort()
        {
            AbortTask();
        }

        protected virtual void RaiseStarted()
        {
            if (Started != null)
            {
                Started(this);
            }
        }

        public virtual void RaiseCompleted()
        {
            SynchronizationEventHandler completed;
            lock (_completedLock)
            {
                // The flag is set under the same lock that takes the snapshot, so each handler is
                // either in the snapshot or sees the flag when added. A second call invokes the
                // current handlers again.
                _completedRaised = true;
                completed = _completed;
            }
            if (completed != null)
            {
                completed(this);
            }
        }

        private readonly List<Exception> _exceptions = new List<Exception>();

        public void AddCustomException(string message)
        {
            _exceptions.Add(new SystemException(message));
        }
    }
}
