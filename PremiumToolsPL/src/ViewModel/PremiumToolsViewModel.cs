/*
 * Builds the content of the premium tools landing page: a localized title, a description that
 * depends on license status, and three tool links that each navigate to one optimizer view. All
 * values are filled once, in OnImportsSatisfied, after the container has set the localization,
 * license and optimizer plugin imports. The optimizer views are held as lazy references, so each
 * view is created only when its link command first runs.
 */
using System;
using System.Collections;
using System.ComponentModel.Composition;
using PremiumToolsPL.View;
using MiteVel;
using WelbeLio;
using static WelbeLio.App.AppCore;
using WelbeLio.BaseClasses;
using WelbeLio.Localization;
using WelbeLio.Plugins;
using PELVOVANIntegrations.Tools;

namespace PremiumToolsPL.ViewModel
{
    [Export]
    class PremiumToolsViewModel : BaseViewModel, IPartImportsSatisfiedNotification
    {
        /// <summary>
        /// These import names match the first argument of the PluginExport attribute on each
        /// optimizer view.
        /// </summary>
        [Import("MemoryOptimizerView")]
        public Lazy<IPlugin, IPluginMetadata> MemoryOptimizer;

        [Import("NetworkOptimizerView")]
        public Lazy<IPlugin, IPluginMetadata> NetOptimizer;

        [Import("ProgramOptimizerView")]
        public Lazy<IPlugin, IPluginMetadata> ProgramOptimizer;

        [Import]
        private ILocalizationService _localization;

        /// <summary>
        /// Used only to query license status when the description is chosen.
        /// </summary>
        [Import]
        private ITalneniaCommon _talneniaCommon;

        /// <summary>
        /// Gets or sets the filter plugin title
        /// </summary>
        public string FilterPluginTitle { get; set; }

        /// <summary>
        /// Gets or sets the filter plugin description
        /// </summary>
        public string FilterPluginDescription { get; set; }

        /// <summary>
        /// Holds anonymous objects, so their ToolLinkTitle, ImagePath, Description and
        /// NavigateToCommand members are reachable only by name, as in data binding.
        /// </summary>
        public ArrayList Tools { get; set; }

        #region IPartImportsSatisfiedNotification implementation

        public void OnImportsSatisfied()
        {
            // The container calls this once all imports are set, so the localized lookups can run
            // here but could not run in a constructor.
            FilterPluginTitle = _localization.GetLocalizedResource("", "08.40_PageTitle_C").ToString();
            // Example: any license status other than NotActivated selects the C2 description,
            // while NotActivated selects C1.
            FilterPluginDescription = HasUserUpgradedToTalnenia() ? _localization.GetLocalizedResource("", "08.40_VendorDescription_C2").ToString() : _localization.GetLocalizedResource("", "08.40_VendorDescription_C1").ToString();

            // Entries are ordered network, program, then memory. Adding a tool needs both its own
            // import and an entry here.
            Tools = new ArrayList
                        {
                            new 
                                {
                                    // Each command reads Value only when it runs, which creates
                                    // the target view at that moment before calling its
                                    // NavigateToView.
                                    ToolLinkTitle = _localization.GetLocalizedResource("", "08.40_LinkedName_1a").ToString(), 
                                    ImagePath = "/PremiumToolsPL;component/Assets/Net_booster_ico.png", 
                                    Description = _localization.GetLocalizedResource("", "08.40_ToolDescription_1b").ToString(), 
                                    NavigateToCommand = new DelegateCommand(() => NetOptimizer.Value.NavigateToView(), WelbeLio.StateManager.LockType.Standard)
                                
                                },
                            new 
                                {
                                    ToolLinkTitle = _localization.GetLocalizedResource("", "08.40_LinkedName_2a").ToString(), 
                                    ImagePath = "/PremiumToolsPL;component/Assets/p-Acellerator_ico.png", 
                                    Description = _localization.GetLocalizedResource("", "08.40_ToolDescription_2b").ToString(), 
                                    NavigateToCommand = new DelegateCommand(() => ProgramOptimizer.Value.NavigateToView(), WelbeLio.StateManager.LockType.Standard)
                                
                                },
                            new 
                                {
                                    ToolLinkTitle = _localization.GetLocalizedResource("", "08.40_LinkedName_3a").ToString(), 
                                    ImagePath = "/PremiumToolsPL;component/Assets/m-Mechanic_ico.png", 
                                    Description = _localization.GetLocalizedResource("", "08.40_ToolDescription_3b").ToString(), 
                                    NavigateToCommand = new DelegateCommand(() => MemoryOptimizer.Value.NavigateToView(), WelbeLio.StateManager.LockType.Standard)
                                
                                }
                          };
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Determines whether the user has upgraded to TALNENIA
        /// </summary>
        /// <returns>
        /// <c>true</c> if the user has upgraded to TALNENIA; otherwise, <c>false</c>.
        /// </returns>
        private bool HasUserUpgradedToTalnenia()
        {
            // The license status is refreshed on each call. Only the first out value is used, and
            // the other three are discarded.
            _talneniaCommon.RefreshLicenseStatus(out var status, out var _, out _, out _, false);
            // Every status except NotActivated counts as upgraded.
            return status != PELVOVANIntegrations.Tools.TalneniaLicenseStatus.NotActivated;
        }

        #endregion
    }
}
