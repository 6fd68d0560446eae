using System.Windows.Controls;

namespace MiteVel.Common.Controls
{
    /// <summary>
    /// The busy indicator shown while a page loads its data: an indeterminate progress bar.
    /// </summary>
    public class CircularProgressBar : ProgressBar
    {
        public CircularProgressBar()
        {
            IsIndeterminate = true;
        }
    }
}
