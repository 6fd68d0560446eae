/*
 * Contract for a named periodic task that reports when it should next run and performs its work
 * when executed.
 */
using System;

namespace Solution.ServiceCore.Actions
{
    public abstract class GenericScheduledAction
    {

        public abstract string Name { get; }

        public abstract DateTime CalculateNextEvent();

        public abstract void Execute(Action<GenericScheduledAction> callback);

    }
}
