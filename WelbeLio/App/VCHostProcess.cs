namespace WelbeLio.App
{
    /// <summary>
    /// The processes that host plug-ins. Callers spell each process several ways; the extra
    /// spellings are aliases of the same value.
    /// </summary>
    public enum VCHostProcess
    {
        /// <summary>The shell, norlalia.exe.</summary>
        VCShell = 0,
        MainHost = VCShell,
        AdhocHost = VCShell,
        VCMain = VCShell,
        MainThread = VCShell,
        MAIN_WINDOW = VCShell,
        UI = VCShell,
        UIApp = VCShell,
        MiteVel = VCShell,
        MiteVelNavigator = VCShell,
        MiteVelProcess = VCShell,

        /// <summary>The tray, vcsystemtray.exe.</summary>
        VCSystemTray = 1,
        SystemTray = VCSystemTray,
        SystemTrayApp = VCSystemTray,
        VCTray = VCSystemTray,
        TASK_TRAY = VCSystemTray,
        VCHost = VCSystemTray,
        Launch = VCSystemTray,
        ServiceDaemon = VCSystemTray,
        MiteVelPluginHost = VCSystemTray,
        PluginBridge = VCSystemTray,

        /// <summary>The agent service host (OpenVCAgentServic).</summary>
        VCAgent = 2,
        Agent = VCAgent,
        Vcagent = VCAgent,
        VCAgentService = VCAgent,
        VCStandardService = VCAgent,
        PrivateService = VCAgent,
        MiteVelUserInterface = VCAgent,

        /// <summary>The admin service host (OpenVCAdminServic).</summary>
        VCAdmin = 3,
        eVCAdmin = VCAdmin,
        LimitedService = VCAdmin,
        MiteVelAdminHost = VCAdmin,

        /// <summary>The Windows service host.</summary>
        VCService = 4,
        Service = VCService,
        ServiceProcess = VCService,
        MiteVelMainHost = VCService,

        /// <summary>The solution updater program.</summary>
        VCPlatformService = 5
    }
}
