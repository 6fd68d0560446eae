/*
 * Sends informational messages to the application logger, which is looked up on first use and kept
 * in a static field shared by all callers; logging failures are ignored.
 */
using System;
using System.ComponentModel.Composition;
using Logger = WelbeLio.Logger;
using Appcore = WelbeLio.App.AppCore;


namespace MetricsAPI
{
    public class Utilities
    {
        [Import(AllowRecomposition = true)]
        private static Logger.ILogger _Ilogger;

        /// <summary>
        /// Logs the information.
        /// </summary>
        /// <param name="function"></param>
        /// <param name="message"></param>
        public static void LogInformation(string function, string message)
        {
            try
            {
                // Until a logger is found, each call tries the lookup again.
                if (null == _Ilogger)
                {
                    _Ilogger = Appcore.ApplicationService.GetInstanceOf<Logger.ILogger>();
                    // Without a logger, the message is dropped.
                    if (null == _Ilogger)
                        return;
                }

                // For example, "Save" and "done" are logged as "Save:done".
                _Ilogger.Log(string.Format("{0}:{1}", function, message), Logger.Category.Information, Logger.Priority.Medium);
            }
            catch (Exception)
            {
                
            }
        }
    }

}
