using System;
using System.Globalization;
using System.Threading;
using Microsoft.Win32;
using WelbeLio.App;
using WelbeLio.HighPrivilegeCommonFunc;

namespace WelbeLio.Eula
{
    /// <summary>
    /// The EULA state kept in the SEULA value (flag bits) under the suite's registry key, written
    /// through the service's privileged functions, and the global event by which the shell tells
    /// a waiting tray that the user has answered.
    /// </summary>
    public class EulaBL
    {
        public const string EulaAcceptedEventName = @"Global\VCEulaAcceptedEvent";
        private const string REGISTRY_SUB_KEY = @"SOFTWARE\Sony Corporation\PELVOVAN Care";
        private const string REGISTRY_VALUE_SEULA = "SEULA";
        private const uint ACCEPTED_BIT = 0x1;
        private const uint NOTACCEPT_BIT = 0x8;

        public static EventWaitHandle _eulaAppceptedGlobalEvent;

        public void CreateGloableEvent()
        {
            _eulaAppceptedGlobalEvent = new EventWaitHandle(false, EventResetMode.ManualReset, EulaAcceptedEventName);
            _eulaAppceptedGlobalEvent.Reset();
        }

        public EULAResult GetSEULAState()
        {
            uint flags = ReadFlags();
            if ((flags & ACCEPTED_BIT) != 0)
                return EULAResult.Accepted;
            if ((flags & NOTACCEPT_BIT) != 0)
                return EULAResult.EULA_NOTACCEPT;
            return EULAResult.None;
        }

        /// <summary>
        /// Stores the answer and signals the global event if a tray waits for it.
        /// </summary>
        public void SetSEULAState(EULAResult result)
        {
            uint flags = ReadFlags() & ~(ACCEPTED_BIT | NOTACCEPT_BIT);
            if (result == EULAResult.Accepted)
                flags |= ACCEPTED_BIT;
            else if (result == EULAResult.NotAccepted)
                flags |= NOTACCEPT_BIT;
            WriteFlags(flags);

            EventWaitHandle accepted;
            if (EventWaitHandle.TryOpenExisting(EulaAcceptedEventName, out accepted))
            {
                accepted.Set();
                accepted.Close();
            }
        }

        public static uint ReadFlags()
        {
            uint flags = 0;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(REGISTRY_SUB_KEY, false))
            {
                object value = key == null ? null : key.GetValue(REGISTRY_VALUE_SEULA);
                if (value != null)
                    UInt32.TryParse(value.ToString(), NumberStyles.Integer, CultureInfo.InvariantCulture, out flags);
            }
            return flags;
        }

        public static bool WriteFlags(uint flags)
        {
            IHighPrivilegeCommonFunc privileged = AppCore.ApplicationService.GetInstanceOf<IHighPrivilegeCommonFunc>();
            return privileged.SetRegistryValue(REGISTRY_VALUE_SEULA, flags.ToString(CultureInfo.InvariantCulture));
        }
    }
}
