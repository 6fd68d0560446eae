namespace WelbeLio.APIs
{
    /// <summary>
    /// How the tray icon steps through its animation frames; Repeat is another name of Forward.
    /// </summary>
    public enum TrayIconAnimationBehavior
    {
        None = 0,
        Forward = 1,
        Repeat = Forward,
        Reverse = 2,
        OneShot = 3,
        OneShotReverse = 4,
        Oscillate = 5
    }
}
