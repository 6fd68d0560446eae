using System;
using System.ComponentModel.Composition;

namespace WelbeLio.Configuration
{
    /// <summary>
    /// Exports a settings page as IConfig with its menu entry.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ConfigExportAttribute : ExportAttribute, IConfigMetadata
    {
        public ConfigExportAttribute(string titleId, string menuTextId, string pluginName, int order, string parentMenuId, string securityKey)
            : base(typeof(IConfig))
        {
            TitleId = titleId;
            MenuTextId = menuTextId;
            PluginName = pluginName;
            Order = order;
            ParentMenuId = parentMenuId;
            SecurityKey = securityKey;
        }

        public string TitleId { get; private set; }

        public string MenuTextId { get; private set; }

        public string PluginName { get; private set; }

        public int Order { get; private set; }

        public string ParentMenuId { get; private set; }

        public string SecurityKey { get; private set; }
    }
}
