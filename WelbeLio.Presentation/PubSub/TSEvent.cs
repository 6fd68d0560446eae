using System.Windows;

namespace WelbeLio.PubSub
{
    /// <summary>
    /// Shows or hides an entry of the troubleshooter hub; EventTarget names the entry.
    /// </summary>
    public class TSEvent
    {
        public string EventTarget { get; set; }

        public Visibility ItemVisibility { get; set; }
    }
}
