namespace WelbeLio.StateManager
{
    /// <summary>
    /// The locks a plug-in can hold through AppCore.StateManager. Callers spell some locks several
    /// ways; the extra spellings are aliases of the same value.
    /// </summary>
    public enum LockType
    {
        /// <summary>No lock: never held, and a command of this type is never blocked.</summary>
        None = 0,

        Normal = 1,
        Standard = Normal,

        /// <summary>Taken while a task runs that keeps the rest of the UI waiting.</summary>
        Modal = 2,
        DisableUI = Modal,
        Block = Modal,
        SelfHelp = Modal,

        Exclusive = 3,
        ExclusiveLock = Exclusive,
        Exclusive_All = Exclusive,

        ResourceLock = 4,
        ExternalTool = 5,
        Mitevel = 6,
        HardwareDiagnostics = 7,
        HardwareDiagnostic = HardwareDiagnostics,
        RepairActionRelated = 8,
        OtherLauncher = 9,

        /// <summary>Held while the application updates itself.</summary>
        SelfUpdate = 10,
        UpdatingApp = SelfUpdate,
        SmartUpdateLock = SelfUpdate,

        LockDebounceNoAdd = 11
    }
}
