/*
 * Builds time-stamp strings for the current moment or a given one.
 */
using System;
using Solution.Types.InferenceEngine.KnowledgeClasses;
namespace Solution.Types.InferenceEngine
{
    public class TimeStamp
    {
        public const string TimeStampPredicateStr = "sc:TimeStamp";

        /// <summary>
        /// The round-trip "o" format keeps the UTC offset and seven fractional second digits, so
        /// the string parses back to the same instant.
        /// </summary>
        public static string GetTimeStampStr(DateTimeOffset dto)
        {
            return dto.ToString("o");
        }

        public static string GetTimeStampStr()
        {
            return GetTimeStampStr(DateTimeOffset.Now);
        }
    }
}
