/*
 * Provides the software history as an observable collection, a refresh call, and an action for
 * each entry.
 */
using System.Collections.ObjectModel;
using WelbeLio.APIs;

namespace HistoryAPI
{
    public interface IUpdateHistory
    {
        ObservableCollection<SoftwareData> GetHistoryList();

        void GetUpdateHistory();

        bool ExecuteHistoryAction(SoftwareData softwareData);
    }
}
