using System.ComponentModel.Composition;
using System.Windows;
using System.Windows.Controls;
using WelbeLio.BaseClasses;

namespace AboutPELVOVANHubPL.ViewModel
{
    /// <summary>
    /// Lays the introduction out across the screen when it is wider than tall, and down it
    /// otherwise; ChangeLayout is called again when the display settings change.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class IntroductionViewModel : BaseViewModel
    {
        private Orientation _layoutOrientation;

        public IntroductionViewModel()
        {
            ChangeLayout();
        }

        public Orientation LayoutOrientation
        {
            get { return _layoutOrientation; }
            set { Set("LayoutOrientation", ref _layoutOrientation, value); }
        }

        public void ChangeLayout()
        {
            LayoutOrientation = SystemParameters.PrimaryScreenWidth >= SystemParameters.PrimaryScreenHeight
                ? Orientation.Horizontal
                : Orientation.Vertical;
        }
    }
}
