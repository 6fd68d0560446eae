/*
 * Keeps tray menu items in a list sorted ascending by Order and rejects an item that equals one
 * already present.
 */
using System.Collections.Generic;

namespace VCSystemTray
{
    /// <summary>
    /// Tray menu items kept sorted by their order.
    /// </summary>
    public class TrayMenuItemCollection
    {
        private readonly List<TrayMenuItem> _menuItems = new List<TrayMenuItem>();

        public IList<TrayMenuItem> MenuItems
        {
            get { return _menuItems.AsReadOnly(); }
        }

        public bool Add(TrayMenuItem item)
        {
            if (_menuItems.Contains(item))
                return false;
            // Inserts before the first item with a greater Order, so equal orders keep insertion
            // order. For example, adding order 3 to orders 1,3 gives 1,3,3, and with no greater
            // item the new one is appended.
            int index = _menuItems.FindIndex(existing => existing.Order > item.Order);
            _menuItems.Insert(index < 0 ? _menuItems.Count : index, item);
            return true;
        }

        public bool Remove(TrayMenuItem item)
        {
            return _menuItems.Remove(item);
        }
    }
}
