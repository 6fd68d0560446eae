/*
 * Extracts the zip named by args[0] into the folder args[1], creating that folder if it is
 * missing, and overwrites existing files. The exit code is 0 when the loop finishes. It is -1 for
 * too few arguments, a missing zip, a folder that cannot be created, or any exception during
 * extraction, whose message is printed.
 */
using System;
using System.IO;
using System.IO.Compression;

namespace ZipHelper
{
    class Program
    {
        static int Main(string[] args)
        {
            int res = -1;
            if (args.Length < 2)
            {
                return res;
            }
            if (!File.Exists(args[0]))
            {
                return res;
            }
            if (!Directory.Exists(args[1]))
            {
                try
                {
                    Directory.CreateDirectory(args[1]);
                }
                catch
                {
                    return res;
                }
            }
            var dir = args[1];

            // A trailing separator lets entry names join onto the folder: "out" and "a/b.txt" give
            // "out/a/b.txt", not "outa/b.txt".
            if (!dir[dir.Length - 1].Equals('/') &&
                !dir[dir.Length - 1].Equals('\\'))
            {
                dir = dir + "/";
            }

            try
            {
                using (ZipArchive archive = ZipFile.OpenRead(args[0]))
                {
                    string rootPath = Path.GetFullPath(dir);
                    foreach (ZipArchiveEntry entry in archive.Entries)
                    {
                        // Gets the full path to ensure that relative segments are removed.
                        string destinationPath = Path.GetFullPath(dir + entry.FullName);
                        // Entries that resolve outside the folder, such as "../x.txt", are
                        // skipped. Because rootPath keeps its trailing separator, a sibling like
                        // "out2" also fails this prefix test.
                        if (!destinationPath.StartsWith(rootPath, StringComparison.OrdinalIgnoreCase))
                        {
                            continue;
                        }
                        var fileDir = Path.GetDirectoryName(destinationPath);
                        if (!Directory.Exists(fileDir))
                        {
                            Directory.CreateDirectory(fileDir);
                        }

                        // Folder entries have an empty Name; their directory was already created
                        // above, so nothing is extracted for them.
                        if (string.IsNullOrEmpty(entry.Name))
                        {
                            continue;
                        }

                        entry.ExtractToFile(destinationPath, true);
                    }
                }
                // Reached even when some entries were skipped by the checks above.
                res = 0;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error:"+ex.Message);
            }
            return res;
        }
    }
}
