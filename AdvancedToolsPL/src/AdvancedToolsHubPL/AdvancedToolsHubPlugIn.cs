/*
 * Supplies a title and parent for a hub navigation entry: the title is this object's ToString text
 * and the parent is null.
 */
using System.ComponentModel.Composition;
using WelbeLio.Plugins;

namespace AdvancedToolsHubPL
{
    class AdvancedToolsHubPlugIn
    {

        public string GetTitle()
        {
            return this.ToString();
        }

        public WelbeLio.NavItem GetParent()
        {
            return null;
        }
    }
}
