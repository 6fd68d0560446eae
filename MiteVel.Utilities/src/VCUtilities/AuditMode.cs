/*
 * Reports whether Windows setup has not yet reached its completed image state. It reads ImageState
 * from the Setup\State key under HKLM once and caches the answer in a single instance created
 * lazily.
 */
using System;
using System.Diagnostics;
using Microsoft.Win32;

namespace MiteVel.Utilities.VCUtilities
{
    public class AuditMode
    {
        private const string winStateKey = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Setup\\State";
        private const string IMAGE_STATE = "ImageState";
        private const string IMAGE_STATE_COMPLETE = "IMAGE_STATE_COMPLETE";

        private static AuditMode instance;
        private bool inAudit;

        private AuditMode()
        {
            try
            {
                RegistryKey winStateReg = Registry.LocalMachine.OpenSubKey(winStateKey, false);
                if (winStateReg != null)
                {
                    // If ImageState is missing, GetValue returns null and ToString throws, and the
                    // catch turns that into false. Any value other than IMAGE_STATE_COMPLETE
                    // counts as audit.
                    string imageState = winStateReg.GetValue(IMAGE_STATE).ToString();
                    inAudit = !(imageState == IMAGE_STATE_COMPLETE);
                }
                else
                {
                    inAudit = false;
                }
            }
            catch (Exception e)
            {
                inAudit = false;
                Trace.WriteLine(String.Format("AuditMode(), exception={0}", e.Message));
            }
        }

        /// <summary>
        /// The first call does the registry read and later calls return the cached flag, so a
        /// change in the state while the process runs is not seen.
        /// </summary>
        public static bool InAudit()
        {
            if (instance == null)
            {
                instance = new AuditMode();
            }
            return instance.inAudit;
        }

        public static bool IsAuditing
        {
            get { return AuditMode.InAudit(); }
        }

    }
}
