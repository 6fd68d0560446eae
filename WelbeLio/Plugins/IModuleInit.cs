namespace WelbeLio.Plugins
{
    /// <summary>
    /// Start-up code of a plug-in, exported as IModuleInit and run once by ModuleInitializer after
    /// the plug-ins are loaded.
    /// </summary>
    public interface IModuleInit
    {
        bool IsInitialized { get; }

        void ConfigureLocalization();

        void Initialize();
    }
}
