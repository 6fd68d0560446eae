namespace WelbeLio.ShowHelp
{
    /// <summary>
    /// Opens the suite's help file at a topic.
    /// </summary>
    public interface ILaunchHelp
    {
        void ShowHelp(int topicId);

        void ShowHelp(string helpFile, int topicId);
    }
}
