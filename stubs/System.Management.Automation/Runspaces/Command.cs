// Stand-in for System.Management.Automation.Runspaces.Command and its parameters.
using System.Collections.ObjectModel;

namespace System.Management.Automation.Runspaces
{
    public sealed class Command
    {
        /// <summary>
        /// isScript is ignored: the text is always run as a script.
        /// </summary>
        public Command(string command, bool isScript)
        {
            CommandText = command;
            Parameters = new CommandParameterCollection();
        }

        public string CommandText { get; private set; }

        public CommandParameterCollection Parameters { get; private set; }
    }

    public sealed class CommandParameterCollection : Collection<CommandParameter>
    {
    }

    public sealed class CommandParameter
    {
        public CommandParameter(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }

        public object Value { get; private set; }
    }
}
