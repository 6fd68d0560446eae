/*
 * Ranks log entries by urgency, from None (0) up to High (3).
 */
namespace JalreZa.Log
{
    public enum Priority
    {
        None = 0,
        Low = 1,
        Normal = 2,
        High = 3,
    }
}
