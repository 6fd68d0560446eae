/*
 * Severity levels for log entries, ordered from Debug up to Exception.
 */
namespace JalreZa.Log
{
    public enum Category
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Exception = 3
    }
}
