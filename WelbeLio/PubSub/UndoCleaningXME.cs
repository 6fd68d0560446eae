namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message naming a target and the number of the undo entry.
    /// </summary>
    public class UndoCleaningXME
    {
        public string EventTarget { get; set; }

        public int UndoNumber { get; set; }
    }
}
