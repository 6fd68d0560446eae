/*
 * Turns a battery care check result into an enabled flag for one of several option rows, where the
 * converter parameter names the row's own result tier. The tiers nest: the not-supported row is
 * enabled only on an exact match, the charge-control row also on Good, the not-set-min row on any
 * of those, and the Bad row always.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OneClickCarePL.Converter
{
    using System.Globalization;
    using OneClickCareAPI;
    [ValueConversion(typeof(CheckResult), typeof(bool))]
    class BatteryResultToEnabledConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            CheckResult result = (CheckResult)value;
            // Both value and parameter are unboxed directly, so the binding must supply a
            // CheckResult parameter (for example through x:Static), not a string.
            CheckResult comparison = (CheckResult)parameter;

            switch (comparison)
            {
                case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:

                    if (result == CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported) return true;
                    break;
                case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:

                    switch (result)
                    {
                        case CheckResult.Good:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:
                            return true;
                    }
                    break;
                case CheckResult.BatteryCareFunctionNotSetMin:

                    switch (result)
                    {
                        case CheckResult.Good:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:
                        case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:
                        case CheckResult.BatteryCareFunctionNotSetMin:
                            return true;
                    }
                    break;
                // The Bad row is enabled whatever the result is.
                case CheckResult.Bad:
                    return true;
            }
            // Any other parameter, and any result outside a row's list, ends here; e.g. parameter
            // BatteryCareFunctionDisabledAndChargeControlAvailable with result
            // BatteryCareFunctionNotSetMin gives false.
            return false;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
