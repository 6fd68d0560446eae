/*
 * Decides audit mode from the machine's setup-state registry value. The value is read on the first
 * request and cached in a Lazy for the life of the shared part.
 */
using System;
using System.ComponentModel.Composition;
using Microsoft.Win32;

namespace WelbeLio.AuditMode
{
    /// <summary>
    /// Audit mode as Windows setup records it: any ImageState other than IMAGE_STATE_COMPLETE.
    /// Read once per process.
    /// </summary>
    [Export(typeof(IAuditMode))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AuditModeCheck : IAuditMode
    {
        private const string SETUP_STATE_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Setup\State";
        private const string IMAGE_STATE = "ImageState";
        private const string IMAGE_STATE_COMPLETE = "IMAGE_STATE_COMPLETE";

        /// <summary>
        /// Lazy's default mode is thread-safe, so concurrent first calls still read the registry
        /// only once.
        /// </summary>
        private readonly Lazy<bool> _inAuditMode = new Lazy<bool>(ReadAuditMode);

        public bool IsInAuditMode()
        {
            return _inAuditMode.Value;
        }

        private static bool ReadAuditMode()
        {
            try
            {
                using (RegistryKey state = Registry.LocalMachine.OpenSubKey(SETUP_STATE_KEY, false))
                {
                    object imageState = state == null ? null : state.GetValue(IMAGE_STATE);
                    // A missing key or value counts as not in audit mode. Any present value whose
                    // text differs from the complete state counts as audit mode.
                    return imageState != null && imageState.ToString() != IMAGE_STATE_COMPLETE;
                }
            }
            catch
            {
                // Registry errors, for example denied access, also report not in audit mode, and
                // that answer is cached like any other.
                return false;
            }
        }
    }
}
