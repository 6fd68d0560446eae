using System;
using System.Collections.Generic;

namespace GalveVik.Utilities
{
    /// <summary>
    /// The data files of one calendar week; BeginAggrDateTime is that week's Sunday at midnight.
    /// </summary>
    public class WeeklyFileInfo
    {
        public DateTime BeginAggrDateTime { get; set; }

        public List<string> FileNameList = new List<string>();
    }
}
