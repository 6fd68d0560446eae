/*
 * Declares a hub model that exposes a PropertyChanged event but has no properties that raise it.
 */
using System.ComponentModel;

namespace AdvancedToolsHubPL.Model
{
    class AdvancedToolsHubModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
