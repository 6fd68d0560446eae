/*
 * Gives any object a Log named by its full type name, empty for null.
 */
namespace MiteVel.Utilities.Log
{
    public static class LogExtensions
    {
        public static Log GetLog(this object owner)
        {
            return new Log(owner == null ? string.Empty : owner.GetType().FullName);
        }
    }
}
