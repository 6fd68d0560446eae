/*
 * Picks an orb image path for one battery care option row, with the parameter naming the row's
 * tier as in the enabled converter. The row that matches the current result shows its lit orb, a
 * higher row shows an unlit orb in its own colour, and a row that does not apply shows the
 * disabled orb.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OneClickCarePL.Converter
{
    using System.Globalization;
    using OneClickCareAPI;
    [ValueConversion(typeof(CheckResult), typeof(string))]
    class BatteryResultToImageSourceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            CheckResult result = (CheckResult)value;
            CheckResult comparison = (CheckResult)parameter;

            var str = string.Empty;
            switch (comparison)
            {
                case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:
                    // The lowest row has no unlit state: any result other than its own greys it
                    // out.
                    str = result == CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported ? "../Assets/orb_green_on.png" : "../Assets/Orb_disable.png";
                    break;
                case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:
                    switch (result)
                    {
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:
                            str = "../Assets/orb_green_off.png";
                            break;
                        // Good counts as this row's lit state, the same as in the enabled
                        // converter.
                        case CheckResult.Good:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:
                            str = "../Assets/orb_green_on.png";
                            break;
                        default:
                            str = "../Assets/Orb_disable.png";
                            break;
                    }
                    break;
                case CheckResult.BatteryCareFunctionNotSetMin:
                    switch (result)
                    {
                        case CheckResult.Good:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:
                            str = "../Assets/orb_yellow_off.png";
                            break;
                        // Information lights the yellow row here, although the enabled converter
                        // leaves that row disabled for it.
                        case CheckResult.Information:
                        case CheckResult.BatteryCareFunctionNotSetMin:
                            str = "../Assets/orb_yellow_on.png";
                            break;
                        default:
                            str = "../Assets/Orb_disable.png";
                            break;
                    }
                    break;
                case CheckResult.Bad:
                    // The red row is never greyed out: it is lit for Bad and unlit for every other
                    // result.
                    str = result == CheckResult.Bad ? "../Assets/orb_red_on.png" : "../Assets/orb_red_off.png";
                    break;
            }
            // A parameter outside the four tiers returns an empty string rather than null.
            return str;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
