// Stand-in for System.Management.Automation.PSDataCollection<T>.
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    /// <summary>
    /// Not thread-safe and raises no events, unlike PowerShell's PSDataCollection.
    /// </summary>
    public class PSDataCollection<T> : Collection<T>
    {
    }
}
