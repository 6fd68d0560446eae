/*
 * Backs a configuration view whose one command logs a metrics click and then clears knowledge
 * dismissals through KnowledgeDismissalHelper. Localized text can be looked up, with a fallback
 * for missing keys.
 */
using System.ComponentModel;
using System.ComponentModel.Composition;
using WelbeLio.Configuration;
using WelbeLio.Localization;
using WelbeLio.BaseClasses;
using WelbeLio.StateManager;
using WelbeLio.Logger;
using WelbeLio.Metrics;
using WelbeLio.App;
using Solution.ServiceCore.Helpers;

namespace TerraPL.ViewModel
{
    [Export]
    public class UnhideConfigViewModel : INotifyPropertyChanged
    {
        public IConfig ConfigView { get; set; }

        ILocalizationService _localizationService;
        public DelegateCommand ResetDismissedCommand { get; set; }

        [ImportingConstructor]
        public UnhideConfigViewModel(ILocalizationService localizationService)
        {
            _localizationService = localizationService;
            // The command runs ResetDismissed, which records the click with MetricsController
            // before calling ClearDismissal with a null argument.
            ResetDismissedCommand = new DelegateCommand(ResetDismissed);
        }

        private void ResetDismissed()
        {
            MetricsController.LogItem("SolutionCenter", "ClearDismissal", "Click");
            KnowledgeDismissalHelper.ClearDismissal(null);
        }

        string GetL10nResource(string pluginname, string key)
        {
            // A missing resource falls back to the key in square brackets, so the key Title yields
            // [Title] instead of null.
            var result = _localizationService.GetLocalizedResource(pluginname, key)
                                             ?? string.Format("[{0}]", key);

            return result.ToString();
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        #endregion
    }
}
