using System.ComponentModel.Composition;
using WelbeLio.Localization;
using WelbeLio.Plugins;

namespace MetricsPL
{
    /// <summary>
    /// Class MetricsModuleInit.
    /// </summary>
    [Export(typeof(IModuleInit))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MetricsModuleInit : IModuleInit
    {
        #region Imports

        /// <summary>
        /// MEF fills this field when composing the shared instance; the null initializer only
        /// stands until composition.
        /// </summary>
        [Import]
        private ILocalizationService _localizationService = null;

        #endregion


        #region IModuleInit 

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public void Initialize()
        {
            // Initialization only marks the module as ready and does no other setup.
            this.IsInitialized = true;
        }

        /// <summary>
        /// Configures the localization.
        /// </summary>
        public void ConfigureLocalization()
        {
        }

        /// <summary>
        /// Gets or sets a value indicating whether this instance is initialized.
        /// </summary>
        /// <value> <c>true</c> if this instance is initialized; otherwise, <c>false</c>.</value>
        public bool IsInitialized { get; set; }
        #endregion
    }
}
