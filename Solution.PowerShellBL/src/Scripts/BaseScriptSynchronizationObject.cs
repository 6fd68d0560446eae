/*
 * Tracks one asynchronous PowerShell invocation for a knowledge action. BeginLaunch creates the
 * output collection, subscribes to the PowerShell instance's state changes and starts the
 * pipeline, storing the async handle in Result. RetrieveResults copies the collected output into
 * Results as strings, and LogError gathers the failure reason and error records into Exceptions.
 * The live PowerShell objects are marked NonSerialized, so they are left out when an instance is
 * serialized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Solution.ServiceCore.Actions;
using Solution.ServiceCore.Synchronization;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using Solution.Types.Logger;
using System.Management.Automation;

namespace Solution.PowerShellBL.Scripts
{
    /// <summary>
    /// Holds data about script execution
    /// </summary>
    [Serializable]
    public partial class BaseScriptSynchronizationObject<T> : ActionSynchronizationObject<T> where T : ActionKnowledge
    {
        [NonSerialized]
        private PSDataCollection<PSObject> _output;
        [NonSerialized]
        private PowerShell _powerShell;

        /// <summary>
        /// Because this is a property rather than a field, the logger adds nothing to serialized
        /// state and is fetched from the singleton on each use.
        /// </summary>
        private LoggerEx _logger
        {
            get { return LoggerEx.Instance; }
        }
        public BaseScriptSynchronizationObject(KnowledgeAction<T> action) : base(action)
        { }

        public void Initialize(PowerShell powerShell)
        {
            _powerShell = powerShell;
            _powerShell.InvocationStateChanged += PowerShellInvocationStateChanged;
        }

        /// <summary>
        /// Requires BeginLaunch to have created _output. Each output becomes its string form and
        /// null entries become empty strings, so outputs Foo and null give Results {"Foo", ""}.
        /// </summary>
        private void RetrieveResults()
        {
            Results = new object[_output.Count];

            for (int i = 0; i < _output.Count; i++)
            {
                var output = _output[i];
                if (output == null)
                {
                    if (_logger != null)
                    {
                        _logger.Debug("   Error - return value {0} is null", i);
                    }
                    ((object[])Results)[i] = "";
                }
                else
                {
                    ((object[])Results)[i] = output.ToString();
                }
            }
        }

        /// <summary>
        /// Builds Exceptions with the reason first, then one exception per error record in order: a
        /// reason plus two records gives three entries. errors must be non-null; with no reason and
        /// no records, Exceptions becomes an empty array rather than null.
        /// </summary>
        private void LogError(PSDataCollection<ErrorRecord> errors, Exception reason)
        {
            var exceptions = new List<Exception>();

            if (reason != null)
            {
                if (_logger != null)
                {
                    _logger.ErrorException("PowerShell logged the following exception:", reason);
                    _logger.ScriptRuningLog("PowerShell logged the following exception:" + reason);
                }
                exceptions.Add(reason);
            }

            if (errors.Count > 0)
            {
                if (_logger != null)
                {
                    _logger.Debug("PowerShell script failed with the following errors:");
                    _logger.ScriptRuningLog("PowerShell script failed with the following errors:");
                }

                foreach (var errorRecord in errors)
                {
                    if (_logger != null)
                    {
                        _logger.Debug(">>>>errorRecord.Exception: {0}", errorRecord.Exception);
                        _logger.ScriptRuningLog(string.Format(">>>>errorRecord.Exception: {0}", errorRecord.Exception));
                    }
                }

                exceptions.AddRange(errors.Select(e => e.Exception));
            }

            Exceptions = exceptions.ToArray();
        }

        /// <summary>
        /// Invokes the powerShell object and keeps the asynchronous result that
        /// can be used to monitor the status.
        /// </summary>
        public void BeginLaunch(PowerShell powerShell)
        {
            // The collection has to exist before BeginInvoke, which streams pipeline output into
            // it. Initialize subscribes to state changes before the invocation starts. The input
            // argument is null, so the script runs without pipeline input.
            _output = new PSDataCollection<PSObject>();
            Initialize(powerShell);
            Result = powerShell.BeginInvoke<PSObject, PSObject>(null, _output);
        }
    }
}
