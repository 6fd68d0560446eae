/*
 * Converts a count in one time unit to a TimeSpan, and the TimeSpan constructor normalises
 * overflow, so 90 Minutes gives 1 hour 30 minutes. An unmatched unit leaves every field zero and
 * yields TimeSpan.Zero.
 */
using System;
using Solution.Types.InferenceEngine.Enums;

namespace Solution.ServiceCore.Helpers
{
    public class ScheduleHelper
    {
		public static TimeSpan CalculateTimespanDuration(int value, TimeUnit unit)
        {
            int seconds = 0;
            int minutes = 0;
            int hours = 0;
            int days = 0;
            switch (unit)
            {
				case TimeUnit.Seconds:
                    seconds = value;
                    break;
				case TimeUnit.Minutes:
                    minutes = value;
                    break;
				case TimeUnit.Hours:
                    hours = value;
                    break;
				case TimeUnit.Days:
                    days = value;
                    break;
            }
            return new TimeSpan(days, hours, minutes, seconds);
        }
    }
}
