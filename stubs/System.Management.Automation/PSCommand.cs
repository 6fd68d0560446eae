// Stand-in for System.Management.Automation.PSCommand: the commands a PowerShell object runs.
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

namespace System.Management.Automation
{
    public sealed class PSCommand
    {
        public PSCommand()
        {
            Commands = new List<Command>();
        }

        public List<Command> Commands { get; private set; }

        /// <summary>
        /// Null is added here; PowerShell throws instead.
        /// </summary>
        public PSCommand AddCommand(Command command)
        {
            Commands.Add(command);
            return this;
        }
    }
}
