// Stand-in for System.Management.Automation.ErrorRecord and its category.
namespace System.Management.Automation
{
    public enum ErrorCategory
    {
        NotSpecified
    }

    public class ErrorCategoryInfo
    {
        public ErrorCategory Category { get; set; }
    }

    public class ErrorRecord
    {
        /// <summary>
        /// A null exception is stored here, whereas the PowerShell class throws
        /// ArgumentNullException.
        /// </summary>
        public ErrorRecord(Exception exception, string errorId, ErrorCategory errorCategory, object targetObject)
        {
            Exception = exception;
            FullyQualifiedErrorId = errorId;
            CategoryInfo = new ErrorCategoryInfo { Category = errorCategory };
            TargetObject = targetObject;
        }

        public Exception Exception { get; private set; }

        public string FullyQualifiedErrorId { get; private set; }

        public ErrorCategoryInfo CategoryInfo { get; private set; }

        public object TargetObject { get; private set; }
    }
}
