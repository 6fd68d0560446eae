/*
 * Holds one parsed raw sample: program name, size ratio and Sid.
 */
namespace VAIOKTFgrApp
{
    public class FgndAppEntity
    {
        public string Exe { get; set; }
        public double Size { get; set; }
        public string Sid { get; set; }
    }
}
