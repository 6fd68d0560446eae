using System.Windows.Input;

namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// The filter bar a page shows above its content: a title and an optional button command.
    /// </summary>
    public class PlugInFilter
    {
        public ICommand ButtonCommandHandler { get; set; }

        public object PluginTitle { get; set; }
    }
}
