/*
 * Maps a check result to the path of its status icon: warning for Bad, good for Good and both
 * battery-care-disabled states, and information for Information and the not-set-min state.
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
    public class ResultToImageSourceConverter : IValueConverter
    {
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            CheckResult result = (CheckResult)value;

            var str = string.Empty;
            switch (result)
            {
                case CheckResult.Bad:
                    str = "../Assets/warning.png";
                    break;
                case CheckResult.Good:
                // Both disabled states share Good's icon; only the not-set-min state is moved down
                // to information.
                case CheckResult.BatteryCareFunctionDisabledAndChargeControlAvailable:
                case CheckResult.BatteryCareFunctionDisabledAndChargeControlNotSupported:
                    str = "../Assets/good.png";
                    break;
                case CheckResult.Information:
                case CheckResult.BatteryCareFunctionNotSetMin:
                    str = "../Assets/information.png";
                    break;
                // NotInstalled yields null, while a result not listed here falls through with an
                // empty string.
                case CheckResult.NotInstalled:
                    str = null;
                    break;
            }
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
