using System;
using System.ComponentModel.Composition;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// Exports a hub tile as IHubItem together with its placement.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HubItemExportAttribute : ExportAttribute, IHubItemMetadata
    {
        public HubItemExportAttribute()
            : base(typeof(IHubItem))
        {
        }

        public HubItemExportAttribute(string securityKey, string hubItemTitleId, string hubItemTextId, string groupName, int order)
            : base(typeof(IHubItem))
        {
            SecurityKey = securityKey;
            HubItemTitleId = hubItemTitleId;
            HubItemTextId = hubItemTextId;
            GroupName = groupName;
            Order = order;
        }

        public string SecurityKey { get; set; }

        public string HubItemTitleId { get; set; }

        public string HubItemTextId { get; set; }

        public string GroupName { get; set; }

        public int Order { get; set; }
    }
}
