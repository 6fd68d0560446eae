namespace WelbeLio.PubSub
{
    /// <summary>
    /// Message carrying a command line's parameters as a string array.
    /// </summary>
    public class CommandLineParametersXME
    {
        public string[] CommandLineParameters { get; set; }
    }
}
