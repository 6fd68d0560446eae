/*
 * Shows or hides an element by whether the bound value names one of four tasks (battery health,
 * battery care function, application failures, windows failures). Parameter "0" hides the element
 * for those tasks, and any other number shows it only for them.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OneClickCarePL.Converter
{
    using System.Globalization;
    public class ImageToVisibilityConverter : IValueConverter
    {
        /// <summary>
        /// Stored in lower case because the value is lowered with ToLowerInvariant before
        /// comparing.
        /// </summary>
        private const string BatteryHealth = "batteryhealth";
        private const string BatteryCareFunction = "batterycarefunction";
        private const string ApplicationFailures = "applicationfailures";
        private const string WindowsFailures = "windowsfailures";
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // ToString lets an enum or other non-string value be matched by its text; e.g.
            // WindowsFailures becomes "windowsfailures".
            var str = value.ToString().ToLowerInvariant();
			// If parameter value is 0.
			if (System.Convert.ToInt32(parameter as string) == 0)
			{
                return str == BatteryHealth || str == BatteryCareFunction 
                    || str == ApplicationFailures || str == WindowsFailures ? Visibility.Collapsed : Visibility.Visible;
			}
			else
			{
                return str == BatteryHealth || str == BatteryCareFunction
                    || str == ApplicationFailures || str == WindowsFailures ? Visibility.Visible : Visibility.Collapsed;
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
