/*
 * Converts a task id string to a Visibility so that one element shows only for the battery health
 * task and another shows for every other task, with the converter parameter choosing which side a
 * binding is on.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OneClickCarePL.Converter
{
    using System.Globalization;
    [ValueConversion(typeof(string), typeof(Visibility))]
    class BatteryHealthToVisibilityConverter : IValueConverter
    {
        private const string BATTERY_HEALTH = "batteryhealth";
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 on a null string returns 0, so a binding with no parameter behaves
            // like parameter "0", where battery health is collapsed and everything else is
            // visible.
            string taskid = value as string;
            
			// If parameter value is 0.
			if (System.Convert.ToInt32(parameter as string) == 0)
			{
				// If string value is "BatteryHealth".
				return taskid.ToLowerInvariant() == BATTERY_HEALTH ? Visibility.Collapsed : Visibility.Visible;
			}
			else
			{
                // A non-zero parameter inverts the rule: "BatteryHealth" with parameter "1" gives
                // Visible, and any other id gives Collapsed.
                return taskid.ToLowerInvariant() == BATTERY_HEALTH ? Visibility.Visible : Visibility.Collapsed;
			}
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
