namespace WelbeLio.PubSub
{
    /// <summary>
    /// Published twice after the plug-ins are loaded: first aimed at "ModuleInitializer", then
    /// with InitializedEvent set once every module has initialized.
    /// </summary>
    public class PluginLoadXME
    {
        public string EventTarget { get; set; }

        public bool LoadEvent { get; set; }

        public bool InitializedEvent { get; set; }
    }
}
