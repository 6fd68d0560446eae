/*
 * Holds a settings object for observers: the constructor loads it once from the injected manager,
 * and assigning a new object to ConfigSettings raises PropertyChanged.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using MetricsAPI;

namespace MetricsPL.ViewModel
{
    [Export]
    public class MetricsConfigViewModel : INotifyPropertyChanged
    {
        private MetricsConfigSettings _configSettings;

        [ImportingConstructor]
        public MetricsConfigViewModel(IMetricsConfigSettingManager manager)
        {
            ConfigSettingManager = manager;
            // Read only here, so later changes held by the manager appear only if ConfigSettings
            // is reassigned.
            _configSettings = ConfigSettingManager.GetConfigSetting();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IMetricsConfigSettingManager ConfigSettingManager { get; set; }

        public MetricsConfigSettings ConfigSettings
        {
            get
            {
                return _configSettings;
            }
            set
            {
                _configSettings = value;
                // The local copy keeps the null check and the call on the same delegate, even if
                // subscribers change in between.
                PropertyChangedEventHandler handler = PropertyChanged;
                if (handler != null)
                {
                    // The string must match the property name for listeners to react.
                    handler(this, new PropertyChangedEventArgs("ConfigSettings"));
                }
            }
        }
    }
}
