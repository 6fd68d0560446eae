// Stand-in for the second COM type library of the tuning engine: the program accelerator tool.
namespace talneniaToolsTypeLib
{
    public interface IProgramAccelerator
    {
        string StartAnalysis(byte drive, IPABitmap bitmap);

        string StartOptimization(byte drive, bool deep, bool deleteJunkFiles, IPABitmap bitmap, bool restart);
    }
}
