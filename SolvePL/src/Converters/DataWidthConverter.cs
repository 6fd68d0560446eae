/*
 * Converts a numeric value bound from WPF into a width, scaling it by a factor parsed from the
 * converter parameter and divided by 2.4. Values of 720 or less are treated as 720, so the result
 * never drops below the width computed for 720. Bad input yields 0, and exceptions are logged.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using WelbeLio.App;
using WelbeLio.Logger;


namespace SolvePL.Converters
{
    public class DataWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value or parameter is handed back unchanged rather than converted.
            if (value == null || parameter == null)
            {
                return value;
            }

            // Stays 0 when the parameter does not parse or the cast below throws, so those cases
            // return 0.
            double reDouble = 0;

            try
            {
                double convertorValue = 0;
                if (Double.TryParse(parameter.ToString(), out convertorValue))
                {
                    // The unboxing cast needs a boxed double; any other type throws
                    // InvalidCastException, which the catch logs. Example with parameter "1.2":
                    // value 1000 gives 1.2 / 2.4 * 1000 = 500, and value 600 gives 1.2 / 2.4 * 720
                    // = 360.
                    if ((Double)value > 720)
                    {
                        reDouble = (convertorValue / 2.4) * (Double)value;
                    }
                    else
                    {
                        reDouble = (convertorValue / 2.4) * 720;
                    }
                }
            }
            catch (Exception ex)
            {
                // The logger is fetched from the application service only when a conversion fails.
                var logger = AppCore.ApplicationService.GetInstanceOf<ILogger>();
                logger.Log("Catch an exception while converting Troubleshooting Column: " + ex.Message, Category.Error, Priority.Medium);
            }
            return reDouble;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Runs the same forward conversion, so two-way bindings get a scaled value back rather
            // than the inverse.
            return Convert(value, targetType, parameter, culture);
        }
    }
}
