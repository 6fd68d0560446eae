using System;
using OneClickCareAPI;

namespace OneClickCareBL
{
    /// <summary>
    /// One status check: what the report shows for it, how it is measured and, when it can be
    /// repaired without the user, how it is repaired.
    /// </summary>
    public class OCCCheck
    {
        public FixType Category { get; set; }

        public string TaskId { get; set; }

        public string TaskName { get; set; }

        public string HelpTopic { get; set; }

        public string Link { get; set; }

        public string LinkParam { get; set; }

        public int SortIndex { get; set; }

        public Func<CheckResult> Run { get; set; }

        /// <summary>
        /// Null when only the user can repair the item (through Link).
        /// </summary>
        public Func<bool> Fix { get; set; }

        public CheckResult Evaluate()
        {
            try
            {
                return Run();
            }
            catch (Exception)
            {
                // A measurement the machine cannot answer (Windows-only sources) reports nothing.
                return CheckResult.None;
            }
        }
    }
}
