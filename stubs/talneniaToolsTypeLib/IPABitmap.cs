// Stand-in for the second COM type library of the tuning engine: the sink for drive bitmaps.
namespace talneniaToolsTypeLib
{
    public interface IPABitmap
    {
        int GetDiskBitmapChunk();

        int GetHistogramBitmapChunk();

        void OnDiskBitmapChanged(byte volume, string data);

        void OnHistogramBitmapChanged(byte volume, string data, sbyte[] bitmap);
    }
}
