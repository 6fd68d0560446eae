namespace WelbeLio.APIs
{
    public enum SoftwareDataMethod
    {
        Installed = 0,
        TEMP = 1,
        NONE = TEMP
    }
}
