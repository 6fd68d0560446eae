/*
 * Turns a script file into a PowerShell Command. CreateCommand reads the file, optionally verifies
 * its digital signature, strips the signature block, wraps the remaining text as a script command
 * and appends each parameter positionally. Any failure along the way yields null instead of an
 * exception.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Composition;
using System.Management.Automation.Runspaces;
using Solution.PowerShellBL.Interfaces;
using Solution.Types.Logger;
using WelbeLio.PubSub.ProcessBridge;
using WelbeLio.App;
using WelbeLio.PubSub;
using Solution.ServiceCore.Verify;
using System;
using Solution.ServiceCore.Helpers;


namespace Solution.PowerShellBL.Scripts
{
    /// <summary>
    /// Facilitates the creation of a command object to work with PowerShell.
    /// </summary>
    [Export(typeof(IScriptCommandHelper))]
    public class ScriptCommandHelper : IScriptCommandHelper
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;

        /// <summary>
        /// checkSignature defaults to true. Passing false skips verification, but the signature
        /// block is still removed.
        /// </summary>
        public Command CreateCommand(string scriptFile, IEnumerable<string> parameters, bool checkSignature = true)
        {
            // create a command representing this script
            Command command = null;
            try
            {
                
                // If the reader returns null, the method ends with null and writes no log entry.
                string script = ScriptCryptFileHelper.ReadFile(scriptFile);
                if(script == null)
                    return null;

                // Verify the dgital signature
                if (checkSignature)
                {
                    string signature = ScriptCryptFileHelper.GetSignatureFile(scriptFile, script,false);
                    // A failed check is written to the diagnostic runtime log and returns null, so
                    // no command is built from that file.
                    if (!ExtractHelper.VerifyDigitalSignature(signature, true))
                    {
                        if (_logger != null)
                        {
                            string message = string.Format("ScriptCommandHelper - The digital signature of {0} is not correct", scriptFile);
                            _logger.DiagnosticRuntimeLog(message);
                        }
                        return null;
                    }
                }
                //If signature verified, remove the signature block, or else no DigitalSignatureTrust check can't pass
                if(!string.IsNullOrEmpty(script))
                {
                  try
                  {
                    const string beginSig = "# SIG # Begin signature block";
                        int beginSigIndex = script.IndexOf(beginSig); 

                        const string endSig = "# SIG # End signature block";
                    int endSigIndex = script.IndexOf(endSig);
                        // Removal spans from the start of the begin marker through the end of the
                        // end marker: begin at 100 and end at 500 removes 500 - 100 + 27 = 427
                        // characters. If either marker is missing, the script is left unchanged.
                        // An end marker placed before the begin marker gives a negative count,
                        // which Remove rejects and the catch below logs.
                        if (beginSigIndex != -1 && endSigIndex != -1)
                        {
                            script = script.Remove(beginSigIndex, endSigIndex - beginSigIndex + endSig.Length);
                        }
                   }
                  catch
                  {
                    if (_logger != null)
                            {
                           _logger.DiagnosticRuntimeLog("ScriptCommandHelper - failed to remove signature block");
                            }
                  }

                }

                // The second argument makes Command treat the text as script content rather than
                // as a command name.
                command = new Command(script, true);
                               
                // set up the parameters if there are any
                if (parameters != null)
                {
                    var newParameters = new Collection<CommandParameter>();
                    
                    foreach (string parameter in parameters)
                    {
                        // A null parameter name makes each value a positional argument, bound in
                        // the order given.
                        var param = new CommandParameter(null, parameter);
                        newParameters.Add(param);
                        command.Parameters.Add(param);
                    }
                }
            }
            catch
            {
                // Any exception while reading, verifying or building the command makes the method
                // return null.
                command = null;
            }

            return command;
        }
    }
}
