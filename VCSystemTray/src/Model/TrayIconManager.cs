namespace VCSystemTray
{
    public delegate void TrayMenuChangedHandler(object sender, TrayMenuItemCollection e);

    /// <summary>
    /// The tray menu shared by the tray and its plug-ins: items are added to the menu (parent
    /// null) or to a parent item, and MenuChanged hands out the menu after every change.
    /// </summary>
    public static class TrayIconManager
    {
        private static readonly TrayMenuItemCollection _menu = new TrayMenuItemCollection();

        public static event TrayMenuChangedHandler MenuChanged;

        public static void AddMenuItem(TrayMenuItem parent, TrayMenuItem item)
        {
            TrayMenuItemCollection target = parent == null ? _menu : parent.SubItems;
            lock (_menu)
            {
                if (!target.Add(item))
                    return;
            }
            RaiseMenuChanged();
        }

        public static void RemoveMenuItem(TrayMenuItem parent, TrayMenuItem item)
        {
            TrayMenuItemCollection target = parent == null ? _menu : parent.SubItems;
            lock (_menu)
            {
                if (!target.Remove(item))
                    return;
            }
            RaiseMenuChanged();
        }

        private static void RaiseMenuChanged()
        {
            TrayMenuChangedHandler handler = MenuChanged;
            if (handler != null)
                handler(null, _menu);
        }
    }
}
