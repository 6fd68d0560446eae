namespace WelbeLio.APIs
{
    public enum WebContentsType
    {
        Online,
        Local,
        Tablet
    }
}
