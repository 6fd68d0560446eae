using System;
using System.ComponentModel.Composition;

namespace WelbeLio.HelpMenu
{
    /// <summary>
    /// Exports a help-menu entry as IHelpMenuItem. MenuTextId "-" is a separator; IsDynamic marks
    /// an entry whose command is only known after its plug-in has loaded its data.
    /// </summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpMenuExportAttribute : ExportAttribute, IHelpMenuMetadata
    {
        public HelpMenuExportAttribute(string pluginName, string menuTextId, int order, bool isDynamic)
            : base(typeof(IHelpMenuItem))
        {
            PluginName = pluginName;
            MenuTextId = menuTextId;
            Order = order;
            IsDynamic = isDynamic;
        }

        public string PluginName { get; private set; }

        public string MenuTextId { get; private set; }

        public int Order { get; private set; }

        public bool IsDynamic { get; private set; }
    }
}
