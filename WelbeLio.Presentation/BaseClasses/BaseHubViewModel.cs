using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Linq;
using WelbeLio.Plugins;

namespace WelbeLio.BaseClasses
{
    /// <summary>
    /// Base of a hub page's view model; the hub name ties the page to its tiles.
    /// </summary>
    public abstract class BaseHubViewModel : BaseViewModel, IPartImportsSatisfiedNotification
    {
        private readonly ObservableCollection<Lazy<IHubItem, IHubItemMetadata>> _hubItems = new ObservableCollection<Lazy<IHubItem, IHubItemMetadata>>();

        protected BaseHubViewModel(string hubName)
        {
            HubName = hubName;
        }

        public string HubName { get; private set; }

        /// <summary>
        /// Every hub tile exported in the catalog; OnImportsSatisfied keeps those of this hub.
        /// </summary>
        [ImportMany(typeof(IHubItem), AllowRecomposition = true)]
        public IEnumerable<Lazy<IHubItem, IHubItemMetadata>> AvailableHubItems { get; set; }

        /// <summary>
        /// The tiles whose hub key (the first value of HubItemExport) is HubName, in their order.
        /// </summary>
        public ObservableCollection<Lazy<IHubItem, IHubItemMetadata>> HubItems
        {
            get { return _hubItems; }
        }

        public virtual void OnImportsSatisfied()
        {
            if (AvailableHubItems == null)
                return;

            _hubItems.Clear();
            foreach (Lazy<IHubItem, IHubItemMetadata> item in AvailableHubItems
                .Where(i => i.Metadata.SecurityKey == HubName)
                .OrderBy(i => i.Metadata.Order))
            {
                _hubItems.Add(item);
            }
        }
    }
}
