/*
 * Holds one aggregated summary per Exe and Sid pair: sample count, average size ratio, four
 * quarter-range size sample counts and total seconds.
 */
namespace VAIOKTFgrApp
{
    public class FgndAppAggrEntiry
    {
        public string Exe { get; set; }
        public string Sid { get; set; }
        public int NrSamples { get; set; }
        public double AvgSizeDesktopRatio { get; set; }
        public int SecAt00_25size { get; set; }
        public int SecAt25_50size { get; set; }
        public int SecAt50_75size { get; set; }
        public int SecAt75_100size { get; set; }
        public int Totalsec { get; set; }
    }
}
