/*
 * Implements the troubleshooter service as one shared MEF part. GetCategories and
 * GetEntitiesForCategory read a lazily loaded XML tree, and ExecuteTroubleshooterAsync runs an
 * entry's action on a background thread, merges its PostRun children into a list kept across runs
 * and hands a copy to the callback. The launch methods start external tools on their own
 * background threads and raise the matching finish event when the process exits. _sync guards both
 * the cached XML and the post-run list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Xml.Linq;
using ContactAndSupportAPI;
using MiteVel.Utilities.VCUtilities;
using SolveAPI;
using SolveAPI.Entities;
using WelbeLio.App;
using WelbeLio.APIs;
using WelbeLio.PubSub;
using WelbeLio.StateManager;

namespace SolveBL
{
    /// <summary>
    /// Troubleshooter business part. The troubleshooters and their categories are read from
    /// Troubleshooters.xml in the program folder. An action that is a web address opens in the
    /// browser; a diagnostic package folder runs in msdt.exe; anything else is started as a program.
    /// A troubleshooter's PostRun children are offered after it has run.
    /// </summary>
    [Export(typeof(ISolve))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class Solve : ISolve
    {
        public const string TROUBLESHOOTERS_FILE = "Troubleshooters.xml";

        /// <summary>
        /// Metric index and bit flags for GetSystemMetrics in IsSupportPen; only the two pen bits
        /// are tested.
        /// </summary>
        private const int SM_DIGITIZER = 94;
        private const int NID_INTEGRATED_PEN = 0x04;
        private const int NID_EXTERNAL_PEN = 0x08;

        /// <summary>
        /// AllowDefault leaves the field null when no part provides the service, so each use checks
        /// for null first; recomposition may replace it later.
        /// </summary>
        [Import(AllowRecomposition = true, AllowDefault = true)]
        private ILaunchBrowser _launchBrowser;

        [Import(AllowRecomposition = true, AllowDefault = true)]
        private IContactAndSupport _contactAndSupport;

        private readonly object _sync = new object();
        /// <summary>
        /// PostRun entries gathered across runs, unique by Action; only touched under _sync.
        /// </summary>
        private readonly List<TroubleshooterEntity> _postList = new List<TroubleshooterEntity>();
        /// <summary>
        /// Cached parse of the troubleshooters file; stays null until a load succeeds.
        /// </summary>
        private XElement _troubleshooters;

        public event VCCFinishEventHandler VCCFinishEvent;

        public event VECFinishEventHandler VECFinishEvent;

        [DllImport("user32.dll")]
        private static extern int GetSystemMetrics(int index);

        public string TroubleshootersFilePath
        {
            get { return Path.Combine(VCPathManager.VCProgramFilesPath, TROUBLESHOOTERS_FILE); }
        }

        private XElement Troubleshooters
        {
            get
            {
                lock (_sync)
                {
                    if (_troubleshooters == null)
                    {
                        // A failed load is not cached, so each later access tries the file again;
                        // any exception, such as a missing file or bad XML, gives null.
                        try
                        {
                            _troubleshooters = XElement.Load(TroubleshootersFilePath);
                        }
                        catch
                        {
                            return null;
                        }
                    }
                    return _troubleshooters;
                }
            }
        }

        public TroubleshooterCategory[] GetCategories()
        {
            // An unloadable file gives an empty array; a Category without a Name attribute gives a
            // category with a null name.
            XElement root = Troubleshooters;
            if (root == null)
                return new TroubleshooterCategory[0];

            return root.Elements("Category")
                .Select(c => new TroubleshooterCategory((string)c.Attribute("Name")))
                .ToArray();
        }

        public TroubleshooterEntity[] GetEntitiesForCategory(TroubleshooterCategory category)
        {
            XElement root = Troubleshooters;
            if (root == null || category == null)
                return new TroubleshooterEntity[0];

            // Names are compared with ordinal string equality, and the entries of every category
            // with that name are joined in document order.
            return root.Elements("Category")
                .Where(c => (string)c.Attribute("Name") == category.Name)
                .SelectMany(c => c.Elements("Troubleshooter"))
                .Select(ToEntity)
                .ToArray();
        }

        /// <summary>
        /// Runs the troubleshooter on a background thread and reports to onComplete when it has
        /// ended. With bRemove the troubleshooter just run is taken off the post-run list.
        /// </summary>
        public void ExecuteTroubleshooterAsync(TroubleshooterEntity troubleshooter, ExecuteTroubleshooterCompletedEventHandler onComplete, bool bRemove = false)
        {
            // The whole run, including the callback, happens on this new thread, so onComplete is
            // not called on the caller's thread.
            Thread thread = new Thread(() =>
            {
                SolveEventArgs args = new SolveEventArgs();
                // Reading Troubleshooters here also loads the file if no earlier call did; on
                // failure the action is not run and PostRunOptions is not set.
                if (Troubleshooters == null)
                {
                    args.SolveResult = SolveEventArgs.SOLVE_LOAD_CATEGORY_FILE_FAILURE;
                }
                else
                {
                    // Run blocks until a started program exits, so the post-run list changes only
                    // after the troubleshooter has ended.
                    args.SolveResult = Run(troubleshooter.Action);

                    lock (_sync)
                    {
                        if (bRemove)
                        {
                            // Removal matches by Action, the same key the list uses to keep
                            // entries unique.
                            _postList.RemoveAll(e => e.Action == troubleshooter.Action);
                        }
                        else
                        {
                            // FindElement gives an empty element when the action is not in the
                            // file, so nothing is added then. Example: the list holds B, and a run
                            // of A whose PostRun children are B and C leaves it as B, C.
                            foreach (XElement post in FindElement(troubleshooter).Elements("PostRun"))
                            {
                                TroubleshooterEntity entity = ToEntity(post);
                                if (!_postList.Any(e => e.Action == entity.Action))
                                    _postList.Add(entity);
                            }
                        }
                        // A copy is handed out so the callback can keep it while later runs change
                        // the shared list.
                        args.PostRunOptions = new List<TroubleshooterEntity>(_postList);
                    }
                }

                if (onComplete != null)
                    onComplete(this, args);
            });
            // A background thread does not keep the process alive while a troubleshooter is still
            // running.
            thread.IsBackground = true;
            thread.Name = "Troubleshooter thread";
            thread.Start();
        }

        public bool IsVECInstalled()
        {
            return File.Exists(ExternalAPPpathManager.Instance.PELVOVANEasyConnectPath);
        }

        /// <summary>
        /// Starts the connection tool and raises VECFinishEvent when it exits.
        /// </summary>
        public void LaunchVEC()
        {
            StartAndWatch(ExternalAPPpathManager.Instance.PELVOVANEasyConnectPath, string.Empty, () =>
            {
                if (VECFinishEvent != null)
                    VECFinishEvent();
            });
        }

        public bool IsVCCInstalled()
        {
            string path = string.Empty;
            string guid = string.Empty;
            // The path and guid are discarded; only whether the lookup succeeded is returned.
            return VCCommonFunc.Instance.GetVCCInfor(ref path, ref guid);
        }

        public bool IsSupportPen()
        {
            try
            {
                // Example: a metric value of 0x05 masks with 0x0C to 0x04, so true. A failed
                // native call or import falls through to false.
                return (GetSystemMetrics(SM_DIGITIZER) & (NID_INTEGRATED_PEN | NID_EXTERNAL_PEN)) != 0;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Starts the control center and raises VCCFinishEvent when it exits.
        /// </summary>
        public void LaunchVCC()
        {
            string path = string.Empty;
            string guid = string.Empty;
            // The lookup's return value is not checked; the guid it fills is passed as the
            // program's argument.
            VCCommonFunc.Instance.GetVCCInfor(ref path, ref guid);
            StartAndWatch(path, guid, () =>
            {
                if (VCCFinishEvent != null)
                    VCCFinishEvent();
            });
        }

        public void LaunchSupport()
        {
            // Reaches the contact page by a cross-module message whose EventTarget names the
            // receiver; nothing waits for a reply.
            CrossModuleCommunication<ContactSonyXME>.Publish(new ContactSonyXME { EventTarget = "ContactAndSupport" });
        }

        public void ClearPostList()
        {
            lock (_sync)
            {
                _postList.Clear();
            }
        }

        /// <summary>
        /// Starts the steps recorder, so the user can record the problem while going through the
        /// troubleshooters.
        /// </summary>
        public void RunFlightDataRecorder()
        {
            try
            {
                // Started without waiting, and a failure to start is swallowed, so the caller is
                // unaffected when the recorder is absent.
                Process.Start(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "psr.exe"));
            }
            catch
            {
            }
        }

        public void ReleaseMyLock()
        {
            // Releases the exclusive lock only when a state manager exists and it holds that lock.
            if (AppCore.StateManager != null && AppCore.StateManager.IsLocked(LockType.Exclusive))
                AppCore.StateManager.ReleaseLock(LockType.Exclusive);
        }

        public bool IsPELVOVANManualVisible()
        {
            return HasContact(c => c.ContactId == ContactId.Manual);
        }

        public bool IsSupportVisible()
        {
            return HasContact(c => !string.IsNullOrEmpty(c.LinkUrl));
        }

        private bool HasContact(Func<Contact, bool> match)
        {
            if (_contactAndSupport == null)
                return false;

            ContactInformation info = _contactAndSupport.GetContactInformation();
            // Null info gives false; null groups are skipped and the match runs over the contacts
            // of the four groups together.
            return info != null && new[] { info.ContactSony, info.MyPELVOVAN, info.OnTheWeb, info.SonyPartners }
                .Where(a => a != null)
                .SelectMany(a => a)
                .Any(match);
        }

        private int Run(string action)
        {
            try
            {
                // Environment variables are expanded first, so an action such as %windir%\x.exe
                // resolves to a full path; a null action becomes empty and fails to start.
                string target = Environment.ExpandEnvironmentVariables(action ?? string.Empty);
                // Any action beginning with http, in any case, counts as a web address, https
                // included.
                if (target.StartsWith("http", StringComparison.OrdinalIgnoreCase))
                {
                    // A missing browser service or a refused connection gives the no-internet code
                    // without opening anything.
                    if (_launchBrowser == null || !_launchBrowser.IsConnectionAllowed(false, false))
                        return SolveEventArgs.SOLVE_WEB_NO_INTERNET;
                    _launchBrowser.LaunchBrowser(target);
                    return SolveEventArgs.SOLVE_SUCESS;
                }

                // An existing folder is taken as a diagnostic package and passed quoted to
                // msdt.exe with /path; anything else is started as given.
                ProcessStartInfo startInfo = Directory.Exists(target)
                    ? new ProcessStartInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), "msdt.exe"), "/path \"" + target + "\"")
                    : new ProcessStartInfo(target);
                using (Process process = Process.Start(startInfo))
                {
                    // Process.Start can return null when no new process was started, and then
                    // there is nothing to wait for.
                    if (process != null)
                        process.WaitForExit();
                }
                return SolveEventArgs.SOLVE_SUCESS;
            }
            catch
            {
                // Any failure to start, a missing file included, maps to the try-later code.
                return SolveEventArgs.SOLVE_WEB_FAILURE_TRY_LATER;
            }
        }

        private void StartAndWatch(string path, string arguments, Action finished)
        {
            // The wait runs on a background thread so the caller returns at once; finished runs
            // even when starting fails, so the finish event is raised either way.
            Thread thread = new Thread(() =>
            {
                try
                {
                    using (Process process = Process.Start(path, arguments))
                    {
                        if (process != null)
                            process.WaitForExit();
                    }
                }
                catch
                {
                }
                finished();
            });
            thread.IsBackground = true;
            thread.Start();
        }

        private XElement FindElement(TroubleshooterEntity troubleshooter)
        {
            // Callers must have seen Troubleshooters as non-null. The search covers Troubleshooter
            // elements at any depth, PostRun children included, and takes the first with the same
            // Action; an empty element is returned when none matches, so callers need no null
            // check.
            return Troubleshooters.Descendants("Troubleshooter")
                .FirstOrDefault(e => (string)e.Attribute("Action") == troubleshooter.Action) ?? new XElement("Troubleshooter");
        }

        private static TroubleshooterEntity ToEntity(XElement e)
        {
            // Missing attributes become null and a missing RequiresElevation becomes false; a
            // RequiresElevation that is not a valid boolean throws FormatException.
            return new TroubleshooterEntity((string)e.Attribute("Name"), (string)e.Attribute("Description"),
                (bool?)e.Attribute("RequiresElevation") ?? false, (string)e.Attribute("Action"));
        }
    }
}
