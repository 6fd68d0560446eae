/*
 * Subtracts a margin given as the converter parameter from a bound width; when the margin is not
 * less than the width, the width comes back unchanged. Converting back is not supported.
 */
using System;
using System.Windows.Data;

namespace AdvancedToolsPL.Converters
{
    [ValueConversion(typeof(Double), typeof(Double))]
    public class WidthToMarginWidthConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double width = (double)value;
            double marginWidth = 0;
            try
            {
                // A missing or unparsable parameter leaves the margin at 0, so the width passes
                // through. For example, 300 with "20" gives 280, and 15 with "20" gives 15.
                marginWidth = System.Convert.ToDouble(parameter as string, culture);
            }
            catch (Exception)
            {
            }
            return width > marginWidth ? width - marginWidth : width;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
