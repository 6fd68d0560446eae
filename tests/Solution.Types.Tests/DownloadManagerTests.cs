/*
 * Tests DownloadManager against an HttpListener started for each test instance on a port found by
 * probing. Serve accepts requests on a background thread and hands each to Answer on the thread
 * pool. Answer streams the same 200000-byte content in 4096-byte chunks, starting at the Range
 * offset where one is allowed. Patches are saved under a per-instance temp folder, which Dispose
 * deletes after closing the listener. The tests check resume, events, cancellation and failure
 * codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using WelbeLio.APIs;
using Xunit;

namespace Solution.Types.Tests
{
    /// <summary>
    /// DownloadManager against a local server that honours "Range: bytes=N-" (except on
    /// /norange, which always answers 200 with the full body) and can stall.
    /// </summary>
    public class DownloadManagerTests : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _prefix;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dlm-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Byte i is i*7 truncated to a byte, e.g. byte 40 is 280 mod 256 = 24. The pattern repeats
        /// every 256 bytes, so a resume at a wrong offset shows unless the error is a multiple of
        /// 256.
        /// </summary>
        private readonly byte[] _content = Enumerable.Range(0, 200000).Select(i => (byte)(i * 7)).ToArray();

        public DownloadManagerTests()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            _prefix = "http://127.0.0.1:" + port + "/";
            _listener.Prefixes.Add(_prefix);
            _listener.Start();
            // A background thread, so it does not keep the test process alive.
            new Thread(Serve) { IsBackground = true }.Start();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _listener.Close();
            Directory.Delete(_folder, true);
        }

        private void Serve()
        {
            while (_listener.IsListening)
            {
                HttpListenerContext ctx;
                // GetContext throws once Dispose closes the listener, and the thread then ends.
                try { ctx = _listener.GetContext(); } catch { return; }
                // Each request gets its own pool thread, so a stalled /slow answer does not hold
                // up the others.
                ThreadPool.QueueUserWorkItem(_ => Answer(ctx));
            }
        }

        /// <summary>
        /// Any exception, such as a client dropping the connection mid-body, is swallowed, so the
        /// pool thread ends without bringing down the test run.
        /// </summary>
        private void Answer(HttpListenerContext ctx)
        {
            try
            {
                int start = 0;
                string range = ctx.Request.Headers["Range"];
                if (range != null && ctx.Request.Url.AbsolutePath != "/norange")
                {
                    // Parses only the form bytes=N-. For example, "bytes=50000-" gives start 50000
                    // and Content-Range bytes 50000-199999/200000. Any other form throws and no
                    // answer is sent.
                    start = int.Parse(range.Substring("bytes=".Length).TrimEnd('-'));
                    ctx.Response.StatusCode = 206;
                    ctx.Response.AddHeader("Content-Range", "bytes " + start + "-" + (_content.Length - 1) + "/" + _content.Length);
                }
                // The body length is what remains after start: 150000 in the example, or 200000
                // with no range.
                ctx.Response.ContentLength64 = _content.Length - start;
                bool slow = ctx.Request.Url.AbsolutePath == "/slow";
                for (int pos = start; pos < _content.Length; pos += 4096)
                {
                    ctx.Response.OutputStream.Write(_content, pos, Math.Min(4096, _content.Length - pos));
                    ctx.Response.OutputStream.Flush();
                    // 200000 bytes is 49 chunks, so at 200 ms each a /slow body takes about ten
                    // seconds, leaving time to cancel.
                    if (slow) Thread.Sleep(200);
                }
                ctx.Response.Close();
            }
            catch
            {
            }
        }

        // The code splits DownLoadPath at its last backslash, as on Windows.
        private Patch NewPatch(string id, string path)
        {
            return new Patch { Id = id, UrlPath = _prefix + path, DownLoadPath = Path.Combine(_folder, "patches") + "\\" + id + ".bin" };
        }

        [Fact]
        public void DownloadsPatchListAndResumesAPartialFile()
        {
            var manager = new DownloadManager();
            var events = new List<string>();
            manager.DownloadStart += (s, e) => events.Add("start");
            manager.DownloadNext += (s, e) => events.Add("next");
            manager.DownLoadCompleted += (s, e) => events.Add("completed");
            var patches = new List<Patch> { NewPatch("p1", "a"), NewPatch("p2", "b") };
            Directory.CreateDirectory(Path.Combine(_folder, "patches"));
            // The second patch already holds its first 50000 bytes, so its download is expected to
            // resume from there.
            File.WriteAllBytes(patches[1].DownLoadPath, _content.Take(50000).ToArray());

            // 0 is the success code.
            Assert.Equal(0, manager.Download(patches));

            Assert.Equal(_content, File.ReadAllBytes(patches[0].DownLoadPath));
            Assert.Equal(_content, File.ReadAllBytes(patches[1].DownLoadPath));
            // No .shtmp temporary may be left beside a finished file.
            Assert.False(File.Exists(patches[1].DownLoadPath + ".shtmp"));
            // For a two-patch list: one start, one next for the move to the second patch, and one
            // completed.
            Assert.Equal(new[] { "start", "next", "completed" }, events);
        }

        [Fact]
        public void ResumeFromAServerIgnoringRangeKeepsOnlyTheFullBody()
        {
            var manager = new DownloadManager();
            var patch = NewPatch("p3", "norange");
            Directory.CreateDirectory(Path.Combine(_folder, "patches"));
            // /norange ignores the range and sends all 200000 bytes with 200. The result must
            // equal the content, not the 50000 old bytes followed by the full body.
            File.WriteAllBytes(patch.DownLoadPath, _content.Take(50000).ToArray());

            Assert.Equal(0, manager.Download(new List<Patch> { patch }));

            Assert.Equal(_content, File.ReadAllBytes(patch.DownLoadPath));
        }

        [Fact]
        public void CancelReturnsOneAndALaterBadAddressReturnsTwo()
        {
            var manager = new DownloadManager();
            int failures = 0;
            manager.DownloadFail += (s, e) => failures++;
            // Cancels on the first progress report, so the slow download stops early.
            manager.DownloadPercentChanged += (s, e) => manager.CancelDownloading();

            // 1 is the cancelled code.
            Assert.Equal(1, manager.Download(new List<Patch> { NewPatch("slow", "slow") }));
            var bad = NewPatch("bad", "");
            // Not a URL; the download is expected to fail with code 2.
            bad.UrlPath = "no address";
            Assert.Equal(2, manager.Download(new List<Patch> { bad }));
            // The same handler counts both runs, so the cancelled download must also raise
            // DownloadFail once.
            Assert.Equal(2, failures);
        }
    }
}
