/*
 * Runs the ZipHelper program through ProgramRunner on archives built in place, then checks its
 * exit code and which files land in the target folder. Each test works in its own new temporary
 * folder from NewFolder. The archive's using block disposes it before the program runs, which
 * writes the zip's central directory to disk so the file can be opened.
 */
using System.IO;
using System.IO.Compression;
using Xunit;

namespace Programs.Tests
{
    public class ZipHelperTests
    {
        private static string NewFolder()
        {
            // A random name gives each call its own folder, so repeated runs do not share files.
            string dir = Path.Combine(Path.GetTempPath(), "ziphelper-" + Path.GetRandomFileName());
            Directory.CreateDirectory(dir);
            return dir;
        }

        private static void AddEntry(ZipArchive archive, string name, string text)
        {
            // Disposing the writer flushes the text and closes the entry stream. In Create mode
            // only one entry stream may be open at a time, so each must close before the next
            // CreateEntry.
            using (var writer = new StreamWriter(archive.CreateEntry(name).Open()))
            {
                writer.Write(text);
            }
        }

        [Fact]
        public void ExtractsNestedEntriesAndSkipsOnesThatClimbOut()
        {
            string work = NewFolder();
            string zip = Path.Combine(work, "in.zip");
            using (var archive = ZipFile.Open(zip, ZipArchiveMode.Create))
            {
                AddEntry(archive, "top.txt", "top");
                // A directory entry: a trailing slash and no data. The run must still succeed with
                // it present.
                archive.CreateEntry("a/");
                AddEntry(archive, "a/b/deep.xml", "<deep/>");
                AddEntry(archive, "a/LICENSE", "licence text");
                // With target work/out this entry would resolve to work/escaped.txt, which the
                // last assertion checks was never written.
                AddEntry(archive, "../escaped.txt", "bad");
            }
            string target = Path.Combine(work, "out");

            // The arguments are the archive and a target folder that does not exist yet.
            int code = ProgramRunner.Run("ZipHelper", zip, target);

            Assert.Equal(0, code);
            Assert.Equal("top", File.ReadAllText(Path.Combine(target, "top.txt")));
            Assert.Equal("<deep/>", File.ReadAllText(Path.Combine(target, "a", "b", "deep.xml")));
            Assert.Equal("licence text", File.ReadAllText(Path.Combine(target, "a", "LICENSE")));
            Assert.False(File.Exists(Path.Combine(work, "escaped.txt")));
        }

        [Fact]
        public void TooFewArgumentsOrMissingZipGiveMinusOne()
        {
            string work = NewFolder();
            // An exit code is one byte on Linux: -1 arrives as 255.
            Assert.Equal(-1 & 0xFF, ProgramRunner.Run("ZipHelper", Path.Combine(work, "x.zip")) & 0xFF);
            // Passes both arguments, but no archive was ever created at that path.
            Assert.Equal(-1 & 0xFF, ProgramRunner.Run("ZipHelper", Path.Combine(work, "x.zip"), work) & 0xFF);
        }
    }
}
