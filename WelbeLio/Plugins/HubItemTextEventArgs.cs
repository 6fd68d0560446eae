using System;

namespace WelbeLio.Plugins
{
    /// <summary>
    /// New title and text resource keys for a hub tile.
    /// </summary>
    public class HubItemTextEventArgs : EventArgs
    {
        public HubItemTextEventArgs(string titleKey, string textKey)
        {
            TitleKey = titleKey;
            TextKey = textKey;
        }

        public string TitleKey { get; private set; }

        public string TextKey { get; private set; }
    }
}
