/*
 * Keeps the current inference gram loaded from an encrypted Inferences.xml file and tells
 * listeners when its content changes. The constructor starts a watcher on that file and queues one
 * background load. A change or create event disables the watcher, sets the importing flag and
 * queues another load. Each load waits, reads the file with retries and compares the result with
 * the current gram. Only when they differ does it assign Inferences, which keeps the old gram in
 * PreviousInferences and raises InferenceChanged. Each load ends by clearing the flag and
 * re-enabling the watcher.
 */
using Solution.ServiceCore.Helpers;
using Solution.Types.InferenceEngine;
using Solution.Types.InferenceEngine.Enums;
using Solution.Types.InferenceEngine.KnowledgeClasses;
using System;
using System.ComponentModel.Composition;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using TerraAPI.Providers;
using static WelbeLio.App.AppCore;
using WelbeLio.Logger;

namespace TerraBL.Providers
{
    [Export(typeof (IInferenceProvider))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class InferenceProvider : IInferenceProvider
    {
        /// <summary>
        /// MEF may fill this import; when it is still null after construction, the constructor
        /// fetches a logger from the service locator.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILogger _logger;
        
        /// <summary>
        /// Guards the read-compare-assign sequence and the flag changes made by the watcher
        /// handler, so a handler waits while a load holds the lock.
        /// </summary>
        private readonly object _lockObj = new object();
        private readonly FileSystemWatcher _inferenceFileWatcher;
        private readonly TaskFactory _taskFactory;
        private InferenceGram _inferences;
        /// <summary>
        /// True from the moment a watcher event queues a load until that load's finally block runs;
        /// events arriving meanwhile are ignored.
        /// </summary>
        private bool _importing;

        #region Properties

        public InferenceGram Inferences
        {
            get
            {
                return _inferences;
            }

            set
            {
                // Every assignment shifts the old value into PreviousInferences and raises
                // InferenceChanged, even when the new value equals the old.
                PreviousInferences = _inferences;
                _inferences = value;
                OnInferenceChanged(_inferences);
            }
        }

        public InferenceGram PreviousInferences { get; set; }

        #endregion

        public event InferenceChangedDelegate InferenceChanged;
        public event InferenceTimestampChangedDelegate InferenceTimestampChanged;

        public InferenceProvider()
        {
            _taskFactory = new TaskFactory();

            var rootPath = ConfigHelper.InferencesFolder;
            // Only the one file name in the top-level inferences folder is watched, because
            // subdirectories are excluded.
            _inferenceFileWatcher = new FileSystemWatcher(rootPath, "Inferences.xml");
            _inferenceFileWatcher.Changed += ImportNewInferenceInferenceFile;
            _inferenceFileWatcher.Created += ImportNewInferenceInferenceFile;
            _inferenceFileWatcher.Error += OnError;
            _inferenceFileWatcher.IncludeSubdirectories = false;
            _inferenceFileWatcher.EnableRaisingEvents = true;

            // The initial load runs on a thread-pool task, so Inferences may still be null when
            // the constructor returns.
            _taskFactory.StartNew(CheckInferenceFiles);

            if(_logger == null)
            {
                _logger = ApplicationService.GetInstanceOf<ILogger>();
            }
        }

        private void CheckInferenceFiles()
        {
            var file = Path.Combine(ConfigHelper.InferencesFolder, "Inferences.xml");
            // The 750 ms pause comes before every read, both the startup load and each load
            // triggered by the watcher.
            Thread.Sleep(750);

            try
            {
                try
                {
                    FetchProblemSolutions(file);
                }
                catch (Exception ex)
                {
                    // The inner catch logs anything escaping the load, so the finally block still
                    // runs and the task ends without an unobserved fault.
                    _logger.Log(ex.Message, Category.Exception, Priority.High);
                }
            }
            finally
            {
                _importing = false;
                // The watcher is re-enabled even after the startup load, where it was never
                // disabled.
                _inferenceFileWatcher.EnableRaisingEvents = true;
            }
        }

        private void FetchProblemSolutions(string fullPath)
        {
            InferenceGram newInferences; 
            
            lock (_lockObj)
            {
                try
                {
                    newInferences = ReadInferenceFile(fullPath);

                    // Listeners are notified only when the content differs; an unreadable file
                    // leaves the current gram in place.
                    if (newInferences == null || InferenceGram.Compare(Inferences, newInferences) == 0)
                    {
                        _logger.Log("No new inference(s) were found", Category.Info, Priority.Medium);
                        return;
                    }

                    Inferences = newInferences;
                }
                catch (Exception ex)
                {
                    _logger.Log("TerraBL InferenceProvider FetchProblemSolutions has exception: " + ex.Message, Category.Exception, Priority.Medium);
                }
            }
        }

        private void ImportNewInferenceInferenceFile(object sender, FileSystemEventArgs e)
        {
            // The flag is read outside the lock, and the Changed event can fire several times for
            // one save; once it is set, those repeats do nothing.
            if(!_importing)
            {
                lock (_lockObj)
                {
                    _importing = true;
                    // The watcher stays off until CheckInferenceFiles finishes, so edits made
                    // during a load raise no events.
                    _inferenceFileWatcher.EnableRaisingEvents = false;
                    _taskFactory.StartNew(CheckInferenceFiles);
                }
            }
        }

        private void OnError(object sender, ErrorEventArgs e)
        {
            _logger.Log("InferenceProvider file watcher error: " + e.GetException(), Category.Exception, Priority.Medium);
        }

        private InferenceGram ReadInferenceFile(string file)
        {
            var trying = true;
            InferenceGram inference = null;            
            var attempt = 0;
            // Up to ten attempts 250 ms apart, about 2.5 seconds, then null is returned.
            while (trying  && attempt < 10)
            {
                try
                {
                    inference = SerializationHelper.DeserializeFromEncryptedXml<InferenceGram>(file);
                    trying = false;
                }
                catch(IOException ex)
                {
                    // IO failures, such as the file still being written, use up one attempt and
                    // wait 250 ms before the next read.
                    _logger.Log("TerraBL.InferenceProvider.ReadInferenceFile(...) threw an IO exception: " + ex.Message, Category.Exception, Priority.Medium);
                    Thread.Sleep(250);
                    ++attempt;
                }
                catch(Exception ex)
                {
                    // Any other failure, such as a decryption or XML error, is retried the same
                    // way rather than ending the loop at once.
                    _logger.Log("TerraBL.InferenceProvider.ReadInferenceFile(...) threw an exception: " + ex.Message, Category.Exception, Priority.Medium);
                    Thread.Sleep(250);
                    ++attempt;
                }
            }            

            return inference;
        }

        private void OnInferenceChanged(InferenceGram inference)
        {
            if(this.InferenceChanged != null)
            {
                InferenceChanged(inference);
            }
        }
    }
}
