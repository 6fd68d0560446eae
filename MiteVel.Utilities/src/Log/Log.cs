using System;
using System.Diagnostics;

namespace MiteVel.Utilities.Log
{
    /// <summary>
    /// Writes trace lines tagged with the name of the type that asked for the log.
    /// </summary>
    public class Log
    {
        private readonly string _source;

        public Log(string source)
        {
            _source = source;
        }

        public void Info(string message)
        {
            Trace.WriteLine(string.Format("{0:u} INFO {1}: {2}", DateTime.Now, _source, message));
        }
    }
}
