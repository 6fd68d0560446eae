using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// The title and description band at the top of a plug-in page, bound to the page's view model.
    /// </summary>
    public partial class FilterControl : UserControl
    {
        public FilterControl()
        {
            InitializeComponent();
        }
    }
}
