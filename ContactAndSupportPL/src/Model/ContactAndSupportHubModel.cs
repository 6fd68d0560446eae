/*
 * Declares a model type that implements INotifyPropertyChanged but has no properties, so nothing
 * in this type raises its PropertyChanged event.
 */
using ContactAndSupportPL.ViewModel;
using System.ComponentModel;
using System.ComponentModel.Composition;
using WelbeLio;
using WelbeLio.BaseClasses;
using SDKApi = ContactAndSupportAPI;

namespace ContactAndSupportPL.Model
{
    class ContactAndSupportHubModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
    }
}
