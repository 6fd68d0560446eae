/*
 * Declares how a PowerShell Command is built from a script file and its parameters, with signature
 * checking on unless the caller turns it off.
 */
using System.Collections.Generic;
using System.Management.Automation.Runspaces;

namespace Solution.PowerShellBL.Interfaces
{
    public interface IScriptCommandHelper
    {
        Command CreateCommand(string scriptFile, IEnumerable<string> parameters, bool checkSignature = true);
    }
}
