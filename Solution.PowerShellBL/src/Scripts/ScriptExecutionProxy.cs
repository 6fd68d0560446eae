/*
 * Declares ScriptExecutionProxy as an internal class with no members, so it carries no state and
 * performs no work.
 */
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Management.Automation.Runspaces;
using Solution.PowerShellBL.Interfaces;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using Solution.ServiceCore.Contracts;

namespace Solution.PowerShellBL.Scripts
{
    class ScriptExecutionProxy 
    {
    }
}
