using System;

namespace VCSystemTray
{
    /// <summary>
    /// One entry of the tray menu, placed by its order; two items with the same order and text
    /// are the same entry.
    /// </summary>
    public class TrayMenuItem
    {
        public const string Separator = "-";

        public TrayMenuItem(int order, string text, Action clickAction)
        {
            Order = order;
            Text = text;
            ClickAction = clickAction;
            Enabled = true;
            SubItems = new TrayMenuItemCollection();
        }

        public int Order { get; private set; }

        public string Text { get; private set; }

        public Action ClickAction { get; private set; }

        public bool Enabled { get; set; }

        public TrayMenuItemCollection SubItems { get; private set; }

        public override bool Equals(object obj)
        {
            TrayMenuItem other = obj as TrayMenuItem;
            return other != null && other.Order == Order && other.Text == Text;
        }

        public override int GetHashCode()
        {
            return Order.GetHashCode() ^ (Text ?? string.Empty).GetHashCode();
        }
    }
}
