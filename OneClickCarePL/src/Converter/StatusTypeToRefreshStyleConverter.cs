/*
 * Multi-value converter that picks the refresh button style for a status page. values[0] is the
 * element that resources are searched from and values[1] is the page's StatusType, whose case
 * selects a resource key looked up with TryFindResource.
 */
using System;
using System.Windows;
using System.Windows.Data;
using OneClickCarePL.ViewModel;

namespace OneClickCarePL.Converter
{
    public class StatusTypeToRefreshStyleConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                FrameworkElement rootElement = values[0] as FrameworkElement;
                StatusType statusType = (StatusType) values[1];
                string resourceKey = string.Empty;
                switch (statusType)
                {
                    case StatusType.Performance:
                        resourceKey = "RefreshPerformanceButtonStyle";
                        break;
                    case StatusType.Security:
                        resourceKey = "RefreshSecurityButtonStyle";
                        break;
                    case StatusType.SystemSettings:
                        resourceKey = "RefreshSystemSettingsButtonStyle";
                        break;
                }
                // Performance, Security and SystemSettings each have a key; any other status
                // leaves the key empty and returns null without a lookup.
                return string.IsNullOrEmpty(resourceKey) ? null : (Style) rootElement.TryFindResource(resourceKey);
            }
            catch (Exception)
            {
                //swallow the exception.. not much we can do about it
            }
            // Reached only when the conversion threw, e.g. values too short, values[1] not a
            // StatusType, a null element, or a found resource that is not a Style; the binding
            // then gets null.
            return null;
        }

        #region Unused Members
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
