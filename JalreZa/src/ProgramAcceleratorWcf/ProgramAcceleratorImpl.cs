/*
 * Exposes one shared wrapper that runs drive analysis or optimization through the object returned
 * by TalneniaSharedObjects.GetProgramAccelerator and relays its events to a caller-supplied
 * callback. GetInstance creates the single instance under a lock and replaces LocalCallback on
 * every call, so the latest caller receives later notifications. StartAnalyze and StartOptimize
 * set the running flag and current drive, run the engine call on a task and wait for its string
 * result. A continuation then clears that state and reports completion. Progress, bitmap and
 * cancel queries are answered from _cancel or forwarded to LocalCallback.
 */
using System;
using System.Collections.Specialized;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using JalreZa.Log;

namespace JalreZa.ProgramAcceleratorWcf
{
    public class ProgramAcceleratorImpl : PELVOVANIntegrations.Tools.IProgramOptimizer, talneniaToolsTypeLib.IToolProgress,  talneniaToolsTypeLib.IPABitmap
    {
        /// <summary>
        /// Serializes GetInstance so two first callers cannot each construct an instance.
        /// </summary>
        private static readonly Object LockObject = new Object();
        private static ProgramAcceleratorImpl _instance;
        /// <summary>
        /// Cleared at each start and set by Cancel; GetCancel returns it.
        /// </summary>
        private bool _cancel;
        /// <summary>
        /// Only one analysis or optimization may run at a time; both start methods refuse while
        /// either flag is set.
        /// </summary>
        private bool _isAnalyzing;
        private bool _isOptimizing;
        /// <summary>
        /// Drive of the running job as a one-character string, emptied when its continuation runs;
        /// null before any job has started.
        /// </summary>
        private string _currentDrive;
      
        private readonly Logger _logger = Logger.Instance;

       
        /// <summary>
        /// Overwritten by each GetInstance call, so notifications go to the most recent caller's
        /// callback.
        /// </summary>
        public PELVOVANIntegrations.Tools.IProgramOptimizerCallBack LocalCallback { get; set; }

   
        /// <summary>
        /// Private so instances come only from GetInstance.
        /// </summary>
        private ProgramAcceleratorImpl()
        {
            _logger.Log("ProgramAcceleratorImpl ctor", Category.Warning, Priority.Normal);
        }

        /// <summary>
        /// Returns the same instance to every caller; a job already running reports to the new
        /// callback, because its continuation reads LocalCallback only when it fires.
        /// </summary>
        public static ProgramAcceleratorImpl GetInstance(PELVOVANIntegrations.Tools.IProgramOptimizerCallBack callback)
        {
            lock (LockObject)
            {
                if (_instance == null)
                {
                    _instance = new ProgramAcceleratorImpl();
                }

                _instance.LocalCallback = callback;

                return _instance;
            }
        }

        /// <summary>
        /// Returns true when the engine produced a non-empty result, or when a job was already
        /// running; false on an empty result or an exception while starting. Example: a call while
        /// an optimization runs logs a warning and returns true without analyzing.
        /// </summary>
        public bool StartAnalyze(char drive, StringDictionary options)
        {
            bool ret = true;

            if (_isAnalyzing || _isOptimizing)
            {
                _logger.Log("Analyze or Optimize already running", Category.Warning, Priority.Normal);
                return ret;
            }

            try
            {
                
                // Reset so a Cancel left over from an earlier job does not stop this one.
                _cancel = false;
                _isAnalyzing = true;
                _currentDrive = drive.ToString(CultureInfo.InvariantCulture);

                var task = Task<string>.Factory.StartNew(() =>
                {
                    return AnalyzeAsync(drive);
                });

                // wait to returning error
                if (String.IsNullOrEmpty(task.Result))
                    ret = false;

                // Runs after the engine call, which task.Result above has already waited for; it
                // clears state and hands the same result string to the callback.
                task.ContinueWith(t =>
                {
                    _currentDrive = String.Empty;
                    _isAnalyzing = false;
                    try
                    {
                        // A throwing or null callback is logged here instead of faulting the
                        // continuation.
                        LocalCallback.OnAnalyzeComplete(t.Result);
                    }
                    catch (Exception ex)
                    {
                        _logger.Log(String.Format("Exception on Analyze callback {0}", ex.StackTrace), Category.Exception, Priority.High);
                    }
                });

            }
            catch (COMException ex)
            {
                // Clears the flag so later StartAnalyze or StartOptimize calls are not refused.
                _isAnalyzing = false;
                _logger.Log(String.Format("Talnenia Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                ret = false;
            }
            catch (Exception ex)
            {
                _isAnalyzing = false;
                _logger.Log(String.Format("Talnenia Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
                ret = false;
            }
            return ret;
        }

        /// <summary>
        /// Runs on a worker task; any engine exception is logged and leaves an empty string, which
        /// StartAnalyze reads as failure.
        /// </summary>
        private string AnalyzeAsync(char drive)
        {
            String ret = "";
            try
            {
                // The drive character is narrowed to a byte, so 'C' is passed as 67; this object
                // is passed as the bitmap receiver.
                ret = TalneniaSharedObjects.GetProgramAccelerator(this).StartAnalysis((byte)drive, (talneniaToolsTypeLib.IPABitmap)this);
            }
            catch (COMException ex)
            {
                _logger.Log(String.Format("Talnenia Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
            }
            catch (Exception ex)
            {
                _logger.Log(String.Format("Talnenia Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
            }
            return ret;
        }

        public int GetDiskBitmapChunk()
        {
            return 392;
        }

        public int GetHistogramBitmapChunk()
        {
            return 0;
        }

        /// <summary>
        /// Disk bitmap changes are ignored; only histogram bitmaps reach the callback.
        /// </summary>
        public void OnDiskBitmapChanged(byte volume, string data)
        {
        }

        /// <summary>
        /// Copies the signed bytes bit for bit into an unsigned array, so -1 arrives as 255, then
        /// forwards the image for that volume.
        /// </summary>
        public void OnHistogramBitmapChanged(byte volume, String data, sbyte[] bitmap)
        {
            byte[] raw = new byte[bitmap.Length];
            Buffer.BlockCopy(bitmap, 0, raw, 0, bitmap.Length);
            LocalCallback.OnImageChanged(volume, raw);
        }

        /// <summary>
        /// Same return rule as StartAnalyze; there is no try block here, and engine errors are
        /// caught in OptimizeAsync.
        /// </summary>
        public bool StartOptimize(char drive, StringDictionary options)
        {
            bool ret = true;
            if (_isAnalyzing || _isOptimizing)
            {
                _logger.Log("Optimize already running", Category.Warning, Priority.Normal);
                return ret;
            }

            _isOptimizing = true;
            _cancel = false;
            _currentDrive = drive.ToString(CultureInfo.InvariantCulture);

            var task = Task<string>.Factory.StartNew(() =>
            {
                return OptimizeAsync(drive, options);
            });

            // wait to returning error
            if (String.IsNullOrEmpty(task.Result))
                ret = false;

            // Clears state and reports the optimization result once the task has finished.
            task.ContinueWith(t =>
            {
                _currentDrive = String.Empty;
                _isOptimizing = false;
                try
                {
                    LocalCallback.OnOptimizeComplete(t.Result);
                }
                catch (Exception ex)
                {
                    _logger.Log("Callback Exception ", Category.Debug, Priority.Normal);
                }
            });

            return ret;
        }

        /// <summary>
        /// Options must hold "deep" and "DeleteJunkFiles" as text Boolean.Parse accepts, such as
        /// "True"; a missing key yields null, Boolean.Parse throws, and an empty string is
        /// returned.
        /// </summary>
        private String OptimizeAsync(char drive, StringDictionary options)
        {
            String ret = "";
            try
            {
                ret = TalneniaSharedObjects.GetProgramAccelerator(this).StartOptimization((byte)drive, Boolean.Parse(options["deep"]), Boolean.Parse(options["DeleteJunkFiles"]), (talneniaToolsTypeLib.IPABitmap)this, true);
            }
            catch (COMException ex)
            {
                _logger.Log(String.Format("Talnenia Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
            }
            catch (Exception ex)
            {
                _logger.Log(String.Format("Talnenia Exception on Analyze {0}", ex.StackTrace), Category.Exception, Priority.High);
            }
            return ret;
        }

        /// <summary>
        /// Only sets the flag that GetCancel returns; the running task is not touched.
        /// </summary>
        public void Cancel()
        {
            _cancel = true;
        }

        public bool IsAnalyzing()
        {
            return _isAnalyzing;
        }

        public bool IsOptimizing()
        {
            return _isOptimizing;
        }

        public string GetCurrentDrive()
        {
            return _currentDrive;
        }

        /// <summary>
        /// Returns the same flag whatever tool and operation are asked about.
        /// </summary>
        public bool GetCancel(talneniaToolsTypeLib.Tools toolId, talneniaToolsTypeLib.Operations
            operation)
        {
            return _cancel;
        }

        /// <summary>
        /// Engine tool and operation values are mapped through TalneniaConverters before reaching
        /// the callback; callback errors are logged at debug level and swallowed.
        /// </summary>
        public void OnToolBegin(talneniaToolsTypeLib.Tools toolId, talneniaToolsTypeLib.Operations operation)
        {
            try
            {
                LocalCallback.OnToolStart(TalneniaConverters.ConvertToVcTool(toolId), TalneniaConverters.ConvertToVcOperation(operation));
            }
            catch (Exception ex)
            {
                _logger.Log("Callback Exception ", Category.Debug, Priority.Normal);
            }
        }

        public void OnToolEnd(talneniaToolsTypeLib.Tools toolId, talneniaToolsTypeLib.Operations operation)
        {
            try
            {
                LocalCallback.OnToolEnd(TalneniaConverters.ConvertToVcTool(toolId), TalneniaConverters.ConvertToVcOperation(operation));
            }
            catch (Exception ex)
            {
                _logger.Log("Callback Exception ", Category.Debug, Priority.Normal);
            }
        }

        /// <summary>
        /// Forwards the converted operation, percent values, message and indeterminate flag; a
        /// failing callback is logged together with the overall percent.
        /// </summary>
        public void OnToolProgress(talneniaToolsTypeLib.Tools toolId, talneniaToolsTypeLib.Operations
            operation, int overallPct, int currentTaskPct, string msg, bool indeterminate)
        {
            try
            {
                LocalCallback.OnProgress(TalneniaConverters.ConvertToVcOperation(operation),
                    overallPct, overallPct, msg, indeterminate);
            }
            catch (Exception ex)
            {
                _logger.Log("Callback Exception " + overallPct, Category.Debug, Priority.Normal);
            }
        }
    }
}
