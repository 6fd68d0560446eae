/*
 * Picks an orb image path for one battery health status slot: the parameter names the slot and the
 * bound value gives the current status, and the slot shows its lit image only when the two match.
 * Good and NeedTest share the green orb, MayKeepGoodState uses yellow, and NeedReplace uses red.
 */
using System;
using System.Windows.Data;
using WelbeLio.HighPrivilegeCommonFunc;

namespace AdvancedToolsPL.Converters
{
    [ValueConversion(typeof(BatterHealthStatusEnum), typeof(string))]
    class BatteryResultsToImageSourceConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BatterHealthStatusEnum resultValue = (BatterHealthStatusEnum)value;
            // As in the enabled converter, the parameter must be a boxed BatterHealthStatusEnum or
            // the cast throws.
            BatterHealthStatusEnum status = (BatterHealthStatusEnum)parameter;
            string vlaue2Return = string.Empty;
            switch (status)
            {
                case BatterHealthStatusEnum.Good:
                    vlaue2Return = (bool)(resultValue == BatterHealthStatusEnum.Good) ? "../Assets/orb_green_on.png" : "../Assets/orb_green_off.png";
                    break;
                case BatterHealthStatusEnum.NeedTest:
                    vlaue2Return = (bool)(resultValue == BatterHealthStatusEnum.NeedTest) ? "../Assets/orb_green_on.png" : "../Assets/orb_green_off.png";
                    break;
                case BatterHealthStatusEnum.MayKeepGoodState:
                    vlaue2Return = (bool)(resultValue == BatterHealthStatusEnum.MayKeepGoodState) ? "../Assets/orb_yellow_on.png" : "../Assets/orb_yellow_off.png";
                    break;
                case BatterHealthStatusEnum.NeedReplace:
                    // For example, parameter NeedReplace with value Good yields the red off image,
                    // and with value NeedReplace it yields the red on image.
                    vlaue2Return = (bool)(resultValue == BatterHealthStatusEnum.NeedReplace) ? "../Assets/orb_red_on.png" : "../Assets/orb_red_off.png";
                    break;
            }
            // An unlisted parameter status falls through to the empty string.
            return vlaue2Return;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
