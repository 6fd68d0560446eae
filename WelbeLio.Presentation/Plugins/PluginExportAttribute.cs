using System;
using System.ComponentModel.Composition;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// Exports a view as IPlugin. A view given a plug-in name (the forms that start with it) is
    /// exported under that name, so GetInstanceOf&lt;IPlugin, IPluginMetadata&gt;(name) finds it;
    /// the hub views (the forms that start with the plug-in id) are exported as IPlugin alone.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class PluginExportAttribute : ExportAttribute, IPluginMetadata
    {
        public PluginExportAttribute()
            : base(typeof(IPlugin))
        {
        }

        public PluginExportAttribute(string pluginId, string pluginDescription, PluginType pluginType, string pluginCategory, int pluginOrder, string pluginSecurityKey)
            : this(pluginId, pluginDescription, pluginType, pluginCategory, pluginOrder, pluginSecurityKey, null, null)
        {
        }

        public PluginExportAttribute(string pluginId, string pluginDescription, PluginType pluginType, string pluginCategory, int pluginOrder, string pluginSecurityKey, string pluginGroup, string pluginReadmeTextId)
            : base(typeof(IPlugin))
        {
            PluginId = pluginId;
            PluginDescription = pluginDescription;
            PluginType = pluginType;
            PluginCategory = pluginCategory;
            PluginOrder = pluginOrder;
            PluginSecurityKey = pluginSecurityKey;
            PluginGroup = pluginGroup;
            PluginReadmeTextId = pluginReadmeTextId;
        }

        public PluginExportAttribute(string pluginName, string pluginId, string pluginDescription, PluginType pluginType, string pluginCategory, int pluginOrder, string pluginSecurityKey)
            : this(pluginName, pluginId, pluginDescription, pluginType, pluginCategory, pluginOrder, pluginSecurityKey, null, null)
        {
        }

        public PluginExportAttribute(string pluginName, string pluginId, string pluginDescription, PluginType pluginType, string pluginCategory, int pluginOrder, string pluginSecurityKey, string pluginGroup, string pluginReadmeTextId)
            : base(pluginName, typeof(IPlugin))
        {
            PluginName = pluginName;
            PluginId = pluginId;
            PluginDescription = pluginDescription;
            PluginType = pluginType;
            PluginCategory = pluginCategory;
            PluginOrder = pluginOrder;
            PluginSecurityKey = pluginSecurityKey;
            PluginGroup = pluginGroup;
            PluginReadmeTextId = pluginReadmeTextId;
        }

        public string PluginName { get; private set; }

        public string PluginId { get; set; }

        public string PluginDescription { get; set; }

        public PluginType PluginType { get; set; }

        public string PluginCategory { get; set; }

        public int PluginOrder { get; set; }

        public string PluginSecurityKey { get; set; }

        public string PluginGroup { get; set; }

        public string PluginReadmeTextId { get; set; }
    }
}
