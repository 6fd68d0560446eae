using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;

namespace AboutPELVOVANHubPL.ViewModel
{
    /// <summary>
    /// Shared creation policy, so every importer gets the same instance of this hub view model.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AboutPELVOVANHubViewModel : BaseHubViewModel
    {
        /// <summary>
        /// Passes the ABOUT_PELVOVAN key to the base hub view model; this class adds nothing else.
        /// </summary>
        public AboutPELVOVANHubViewModel()
            : base("ABOUT_PELVOVAN")
        {
        }
    }
}
