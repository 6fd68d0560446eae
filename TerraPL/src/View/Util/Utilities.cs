using MiteVel.Utilities.VCUtilities;

namespace TerraPL.View.Util
{
    public static class Utilities
    {
        public const double PROBLEM_GRID_WIDTH = 320;

        public const double SOLUTION_MARGIN_WIDTH = 64;

        /// <summary>
        /// Screen DPI as a ratio of 96 in each direction.
        /// </summary>
        public static void GetDeviceCaps(ref double dpiX, ref double dpiY)
        {
            WindowSizeManager.GetDeviceCaps(ref dpiX, ref dpiY);
        }
    }
}
