/*
 * Abstract, serializable root for actions that carry string parameters and may release resources.
 */
using System;

namespace Solution.ServiceCore.Actions
{
    [Serializable]
    public abstract class BaseAction : IDisposable
    {
        public string[] Parameters { get; set; }

        public virtual void Dispose()
        {
        }
    }
}
