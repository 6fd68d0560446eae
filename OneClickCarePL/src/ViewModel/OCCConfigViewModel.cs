/*
 * View model exported through MEF for the configuration screen. Its constructor loads the current
 * settings from the injected manager, then builds three fixed label lists for selectors: seven
 * localized day entries, twenty-four hour labels, and three localized interval entries. The lists
 * are built once and exposed through getter-only properties. Only replacing ConfigSettings as a
 * whole raises PropertyChanged.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using OneClickCareAPI;
using System.Collections.Generic;
using WelbeLio.Localization;
using System.Linq;

namespace OneClickCarePL.ViewModel
{
    [Export]
    public class OCCConfigViewModel : INotifyPropertyChanged
    {
        private OCCConfigSettings _configSettings;
        private readonly ILocalizationService _localizationService;
        private readonly string[] _daysOfTheWeek;
        private readonly string[] _hoursOfTheDay;
        private readonly string[] _scheduleInterval;

        [ImportingConstructor]
        public OCCConfigViewModel(IOCCConfigSettingManager manager, ILocalizationService localizationService)
        {
            _localizationService = localizationService;

            ConfigSettingManager = manager;
            _configSettings = ConfigSettingManager.GetConfigSetting();
           
            // One list is reused for all three arrays. ToArray copies its contents before each
            // Clear, so the arrays stay independent of one another.
            var items = new List<string>();

            //Need to do an explicit type conversion to string firt, to ensure the correct object type is returned.
            //Passing the localized string direct to items.Add() will not return anything in the generic object.
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_OptionItem_6a"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Option_6b"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Option_6c"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Option_6d"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Option_6e"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Option_6f"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Option_6g"));

            // The array keeps the order of the resource keys above, so any index a selector binds
            // to follows that order.
            _daysOfTheWeek = items.ToArray();

            items.Clear();

            // Only the time of day is used, so the date itself does not matter, as long as it
            // starts at midnight.
            var dateOfInterest = new DateTime(1900, 12, 24);

            // Twenty-four steps of one hour give labels from midnight to 23:00. The "t" format
            // uses the current culture's short time pattern, so en-US shows "12:00 AM" through
            // "11:00 PM", while many other cultures show "00:00" through "23:00".
            for (int item = 0; item < 24; item++)
            {
                items.Add(dateOfInterest.ToString("t"));
                dateOfInterest = dateOfInterest.AddHours(1);
            }
            
            _hoursOfTheDay = items.ToArray();

            items.Clear();

            //Need to do an explicit type conversion to string firt, to ensure the correct object type is returned.
            //Passing the localized string direct to items.Add() will not return anything in the generic object.
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Dropdown_11"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Dropdown_11a"));
            items.Add((string)_localizationService.GetLocalizedResource("OneClickCarePL", "01.5.2_Dropdown_11b"));

            // This array holds exactly the three interval entries, in resource-key order.
            _scheduleInterval = items.ToArray();
        }
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion

        #region Properties

        /// <summary>
        /// Each call returns the same array instance, so any change a caller makes to an element is
        /// visible to every later reader.
        /// </summary>
        public string[] HoursOfTheDay
        {
            get
            {
                return _hoursOfTheDay;
            }
        }
        public string[] DaysOfTheWeek
        {
            get
            {
                return _daysOfTheWeek;
            }
        }
        public string[] ScheduleInterval
        {
            get { return _scheduleInterval; }
        }

        public IOCCConfigSettingManager ConfigSettingManager { get; set; }

        public OCCConfigSettings ConfigSettings
        {
            get { return _configSettings; }
            // The event fires on every assignment, even when the same instance is assigned again.
            // Changes made to properties inside the settings object raise nothing here.
            set 
            { 
                _configSettings = value;
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ConfigSettings"));
            }
        }

        #endregion
    }
}
