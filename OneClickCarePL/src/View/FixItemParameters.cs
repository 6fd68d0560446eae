using System.ComponentModel.Composition;


namespace OneClickCarePL.View
{
   /// <summary>
    /// Fix item parameters
   /// </summary>
    public class FixItemParameters
    {
        public string Link { get; set; }
        public string LinkParam { get; set; }
    }
}
