/*
 * Turns a battery health status into a bool that is true only when the bound status equals the
 * status passed as the converter parameter, for example to enable one control per status.
 * Converting back is not supported.
 */
using System;
using System.Windows.Data;
using WelbeLio.HighPrivilegeCommonFunc;

namespace AdvancedToolsPL.Converters
{
    [ValueConversion(typeof(BatterHealthStatusEnum), typeof(bool))]
    class BatteryResultsToEnabledConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            BatterHealthStatusEnum resultValue = (BatterHealthStatusEnum)value;
            // The parameter must be a boxed BatterHealthStatusEnum, such as one supplied through
            // x:Static; a plain string parameter fails this cast.
            BatterHealthStatusEnum status = (BatterHealthStatusEnum)parameter;
            switch (status)
            {
                case BatterHealthStatusEnum.Good:
                    return (bool)(resultValue == BatterHealthStatusEnum.Good);
                case BatterHealthStatusEnum.NeedTest:
                    return (bool)(resultValue == BatterHealthStatusEnum.NeedTest);
                case BatterHealthStatusEnum.MayKeepGoodState:
                    return (bool)(resultValue == BatterHealthStatusEnum.MayKeepGoodState);
                case BatterHealthStatusEnum.NeedReplace:
                    return (bool)(resultValue == BatterHealthStatusEnum.NeedReplace);
                // A parameter outside the four listed statuses gives false even when it equals the
                // value.
                default:
                    return false;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
