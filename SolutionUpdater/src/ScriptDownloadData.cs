/*
 * Describes a script to download; the comparer treats entries as equal by Filename alone, so
 * duplicates of one file collapse.
 */
using System;
using System.Collections.Generic;

namespace Solution.Updater
{
    public class ScriptDownloadData
    {
        public ScriptType ScriptType { get; set; }
        public String Filename { get; set; }
        public String Id { get; set; }
        public Int32 Version { get; set; }
    }

    public class ScriptDownloadDataComparer : IEqualityComparer<ScriptDownloadData>
    {
        public bool Equals(ScriptDownloadData x, ScriptDownloadData y)
        {
            // The comparison is ordinal and case-sensitive; GetHashCode throws on a null Filename.
            return string.Equals(x.Filename, y.Filename);
        }

        public int GetHashCode(ScriptDownloadData obj)
        {
            return obj.Filename.GetHashCode();
        }
    }
}
