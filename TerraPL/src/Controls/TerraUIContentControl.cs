using System.Windows.Controls;

namespace TerraPL.Controls
{
    /// <summary>
    /// Base of the solution center views.
    /// </summary>
    public class TerraUIContentControl : UserControl
    {
        public virtual void InitializeViewModel()
        {
        }
    }
}
