// Stand-in for System.Management.Automation.RuntimeException: a script error with its record.
namespace System.Management.Automation
{
    [Serializable]
    public class RuntimeException : Exception
    {
        public RuntimeException(string message) : base(message)
        {
            ErrorRecord = new ErrorRecord(this, "RuntimeException", ErrorCategory.NotSpecified, null);
        }

        public ErrorRecord ErrorRecord { get; private set; }
    }
}
