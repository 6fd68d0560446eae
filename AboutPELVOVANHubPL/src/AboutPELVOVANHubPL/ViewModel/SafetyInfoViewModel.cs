using System.ComponentModel.Composition;
using WelbeLio.BaseClasses;

namespace AboutPELVOVANHubPL.ViewModel
{
    /// <summary>
    /// Shared, so all importers get one instance; its behaviour comes wholly from BaseViewModel.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class SafetyInfoViewModel : BaseViewModel
    {
    }
}
