/*
 * Feeds Turtle text from the symptoms folder to the inference engine. Start builds a file watcher
 * whose create and change events, plus one immediate sweep, call TakeUpSymptomFiles, which reads
 * each .ttl file under one lock, passes its text to UpdateInferences and deletes it. Stop only
 * pauses events; Shutdown also disposes the watcher, so a later Start builds a new one.
 */
using System;
using System.IO;
using System.Linq;
using Solution.ServiceCore.Contracts;
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.Logger;

namespace Solution.ServiceCore.Watchers
{
    /// <summary>
    /// Hands every .ttl file dropped in the Symptoms folder to the inference engine, oldest first,
    /// and deletes it once taken up.
    /// </summary>
    public class SymptomsWatcher : ISymptomsWatcher
    {
        private readonly LoggerEx _logger = LoggerEx.Instance;
        /// <summary>
        /// Serializes sweeps, since watcher events arrive on pool threads and can overlap each
        /// other and Start's own sweep; without it two sweeps could hand the same file to the
        /// engine twice.
        /// </summary>
        private readonly object _sync = new object();
        private readonly ISolutionInferenceEngine _engine;
        private FileSystemWatcher _watcher;

        public SymptomsWatcher(ISolutionInferenceEngine engine)
        {
            _engine = engine;
        }

        public void Start()
        {
            // The watcher is built only once; a Start after Stop just re-enables its events.
            if (_watcher == null)
            {
                _watcher = new FileSystemWatcher(ConfigHelper.SymptomsFolder, "*.ttl");
                _watcher.Created += (sender, e) => TakeUpSymptomFiles();
                _watcher.Changed += (sender, e) => TakeUpSymptomFiles();
            }
            _watcher.EnableRaisingEvents = true;
            // The immediate sweep takes up files that arrived while no events were being raised.
            TakeUpSymptomFiles();
        }

        public void Stop()
        {
            if (_watcher != null)
                _watcher.EnableRaisingEvents = false;
        }

        public void Shutdown()
        {
            Stop();
            if (_watcher != null)
            {
                _watcher.Dispose();
                _watcher = null;
            }
        }

        public void TakeUpSymptomFiles()
        {
            lock (_sync)
            {
                // Files with the same write time are ordered by name, so the order is fixed.
                var files = new DirectoryInfo(ConfigHelper.SymptomsFolder).GetFiles("*.ttl")
                    .OrderBy(f => f.LastWriteTimeUtc).ThenBy(f => f.Name);
                foreach (var file in files)
                {
                    try
                    {
                        string turtle = File.ReadAllText(file.FullName);
                        _engine.UpdateInferences(turtle);
                        file.Delete();
                    }
                    catch (IOException ex)
                    {
                        // An IOException, such as a file still held open by its writer, leaves the
                        // file in place for the next event or sweep; any other exception leaves
                        // the loop and the lock.
                        _logger.ErrorException(string.Format("Symptom file {0} not taken up yet", file.Name), ex);
                    }
                }
            }
        }
    }
}
