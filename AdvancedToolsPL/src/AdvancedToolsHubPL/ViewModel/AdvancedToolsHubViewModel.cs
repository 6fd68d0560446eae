/*
 * Exports a hub view model through MEF that passes the shared hub name to its base class and
 * exposes three display strings, two of them looked up in the AdvancedTools localization table.
 */
using System.ComponentModel.Composition;
using System.Windows;
using WelbeLio.PubSub;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;

namespace AdvancedToolsHubPL.ViewModel
{
    [Export]
    public class AdvancedToolsHubViewModel : BaseHubViewModel
    {
        [Import]
        private ILocalizationService _localizationService;

        public string Title
        {
            // Returns the key text itself, without a lookup through the localization service.
            get { return "8.H_IntroText_1"; }
        }
        public string FilterPluginTitle
        {
            get
            {
                // _localizationService is filled by MEF property import, so these getters work
                // only after composition; before that the field is null and the call throws.
                return _localizationService.GetLocalizedResource("AdvancedTools", "8.H_PageTitle_C").ToString();
            }
        }
        /// <summary>
        /// Description for filter plugin
        /// </summary>
        public string FilterPluginDescription
        {
            get
            {
                return _localizationService.GetLocalizedResource("AdvancedTools", "8.H_IntroText_1").ToString();
            }
        }

        public AdvancedToolsHubViewModel()
            : base(AdvancedToolsPL.Constants.HubName)
        {
        }
    }
}
