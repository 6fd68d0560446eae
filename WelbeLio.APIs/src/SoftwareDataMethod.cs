/*
 * Install method values; NONE and TEMP are the same value, 1.
 */
namespace WelbeLio.APIs
{
    public enum SoftwareDataMethod
    {
        TEMP = 1,
        NONE = TEMP
    }
}
