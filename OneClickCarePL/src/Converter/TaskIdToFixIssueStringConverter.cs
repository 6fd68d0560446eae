/*
 * Returns the localized link text for fixing an issue, choosing one resource key for the battery
 * care function task and another for every other task id.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OneClickCarePL.Converter
{
    using System.Globalization;
    using WelbeLio.App;
    using WelbeLio.Localization;

    [ValueConversion(typeof(string), typeof(string))]
    class TaskIdToFixIssueStringConverter : IValueConverter
    {
        private const string BATTERY_CARE_FUNCTION = "BATTERYCAREFUNCTION";
        #region IValueConverter Members

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            string taskid = value as string;

            // The localization service is resolved from the application container on every call,
            // and the text comes from this plugin's resource group; the task id match ignores
            // case.
            var loc = AppCore.ApplicationService.GetInstanceOf<ILocalizationService>();
            return loc.GetLocalizedResource<string>(Constants.PLUGIN_NAME_PL, 
				taskid.ToUpperInvariant() == BATTERY_CARE_FUNCTION ? "05.00_TextLink_11" : "05.00_TextLink_8");
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
