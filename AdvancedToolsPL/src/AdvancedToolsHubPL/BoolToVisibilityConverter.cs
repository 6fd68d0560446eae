/*
 * Maps a boolean binding value to Visible when true and Collapsed when false, so a hidden element
 * takes no layout space; a null or non-bool value throws on the cast, and converting back is not
 * supported.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace AdvancedToolsHubPL
{
    public class BoolToVisibilityConverter : System.Windows.Data.IValueConverter
    {

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return (bool)value ? Visibility.Visible : Visibility.Collapsed;

        }

        public object ConvertBack(object value2, Type targetType2, object parameter2, System.Globalization.CultureInfo culture2)
        {
            throw new NotImplementedException();
        }
    }
}
