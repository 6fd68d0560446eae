using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace OneClickCareBL
{
    /// <summary>
    /// Cleans folders by moving their files into a numbered backup, so that a cleaning can be
    /// undone until its backup is removed.
    /// </summary>
    public class DiskCleaner
    {
        private const string ManifestName = "Cleaned.txt";
        private readonly string _backupRoot;

        public DiskCleaner(string backupRoot)
        {
            _backupRoot = backupRoot;
        }

        /// <summary>
        /// Returns the number of this cleaning (the one UndoCleaning takes); files that cannot be
        /// moved, such as files in use, stay where they are.
        /// </summary>
        public int Clean(IEnumerable<string> folders)
        {
            int index = NextIndex();
            string backup = Path.Combine(_backupRoot, index.ToString());
            Directory.CreateDirectory(backup);
            List<string> manifest = new List<string>();
            int n = 0;

            foreach (string folder in folders.Where(Directory.Exists))
            {
                foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories))
                {
                    string target = Path.Combine(backup, (n++).ToString());
                    try
                    {
                        File.Move(file, target);
                        manifest.Add(file + "\t" + target);
                    }
                    catch (IOException)
                    {
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
            }

            File.WriteAllLines(Path.Combine(backup, ManifestName), manifest);
            return index;
        }

        /// <summary>
        /// Puts the files of cleaning <paramref name="index"/> back; false when there is no such
        /// cleaning.
        /// </summary>
        public bool Undo(int index)
        {
            string backup = Path.Combine(_backupRoot, index.ToString());
            string manifest = Path.Combine(backup, ManifestName);
            if (!File.Exists(manifest))
                return false;

            bool restored = true;
            foreach (string[] entry in File.ReadAllLines(manifest).Select(l => l.Split('\t')).Where(e => e.Length == 2))
            {
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(entry[0]));
                    File.Move(entry[1], entry[0]);
                }
                catch (IOException)
                {
                    restored = false;
                }
            }

            if (restored)
                Directory.Delete(backup, true);
            return restored;
        }

        private int NextIndex()
        {
            if (!Directory.Exists(_backupRoot))
                return 1;
            int last = 0;
            foreach (string dir in Directory.GetDirectories(_backupRoot))
            {
                int value;
                if (int.TryParse(Path.GetFileName(dir), out value) && value > last)
                    last = value;
            }
            return last + 1;
        }
    }
}
