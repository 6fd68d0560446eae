/*
 * Finds and launches an external recovery program, exported through MEF as the shared IVRC part.
 * LaunchVRC takes a resource lock on a worker thread, resolves the executable and its folder with
 * GetVRCParameter, and asks an admin service reached over WCF to start it. It then raises
 * VRCFinishEvent on the UI dispatcher. Both DoesVRCExist and GetVRCParameter probe the same five
 * fixed install paths in the same order, so availability checks and launches agree on which
 * executable is used.
 */
using System;
using System.Collections.Generic;
using AdvancedToolsAPI;
using System.Threading;
using System.IO;
using WelbeLio.App;
using AdvancedToolsBL.Wcf;
using System.ComponentModel.Composition;
using System.Windows.Forms;
using MiteVel.Utilities.VCUtilities;
using WelbeLio.ExternalStatus;

namespace AdvancedToolsBL
{
    public enum VCRRunningType
    {
        install = 0,
        uninstall = 1,
        unknown = 2,
    }

    public enum VCRExeType
    {
        Read = 0, 
        Crm = 1,
        CheckRecoveryPartition = 2,
    }

    /// <summary>
    /// The Shared creation policy makes every importer of IVRC receive one instance, so handlers
    /// added to VRCFinishEvent by different importers all sit on the same backing field.
    /// </summary>
    [Export(typeof(IVRC))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VRCPlgin : IVRC
    {
        /// <summary>
        /// Backing delegate for VRCFinishEvent. It is written only through the compare-exchange
        /// loops below, and it is read by the worker thread in LaunchVRC.
        /// </summary>
        private VRCFinishedEventHandler VRCFinishEvent_;

        /// <summary>
        /// Only the flag from DoesVRCExist matters here; the resolved path is discarded.
        /// </summary>
        public bool IsVRCAvail()
        {
            bool bRet = false;
            string fileExePath = this.DoesVRCExist(ref bRet);

            return bRet;
        }

        #region IVRC Members

        public event VRCFinishedEventHandler VRCFinishEvent
        {
            add
            {
                VRCFinishedEventHandler eventHdr;
                VRCFinishedEventHandler oldValue;

                // A lock-free update. It snapshots the field, builds the combined delegate, and
                // swaps it in only if the field still holds the snapshot. If another thread
                // changed it in between, CompareExchange returns the newer value and the loop
                // retries, so no concurrent subscription is lost.
                eventHdr = VRCFinishEvent_;
                do
                {
                    oldValue = eventHdr;
                    VRCFinishedEventHandler combileHdr = (VRCFinishedEventHandler)Delegate.Combine(oldValue, value);
                    eventHdr = Interlocked.CompareExchange(ref VRCFinishEvent_, combileHdr, oldValue);
                }
                while (eventHdr != oldValue);
            }
            remove
            {
                VRCFinishedEventHandler eventHdr;
                VRCFinishedEventHandler oldValue;

                // Same retry loop as add, using Delegate.Remove; removing a handler that is not
                // present leaves the list unchanged.
                eventHdr = VRCFinishEvent_;
                do
                {
                    oldValue = eventHdr;
                    VRCFinishedEventHandler removeHdr = (VRCFinishedEventHandler)Delegate.Remove(oldValue, value);
                    eventHdr = Interlocked.CompareExchange(ref VRCFinishEvent_, removeHdr, oldValue);
                }
                while (eventHdr != oldValue);
            }
        }

        public void LaunchVRC()
        {
            // All the work runs on a new thread, so LaunchVRC returns at once. If RequestLock
            // fails, nothing is launched and the finish event is not raised.
            Thread iThread = new Thread(delegate()
            {
                if (AppCore.StateManager.RequestLock(this, WelbeLio.StateManager.LockType.ResourceLock))
                {
                    try
                    {
                        string filePath = string.Empty;
                        string workingDir = string.Empty;
                        bool bWatiForMainWinIdle = true;

                        this.GetVRCParameter(ref filePath, ref workingDir);

                        // When the admin service cannot be opened or WCF never becomes ready, no
                        // launch happens, but the finish event below is still raised.
                        bool bRet = VCCommonFunc.Instance.OpenVCAdminServic();
                        if (bRet)
                        {
                            ToolsProxy toolsProxy = new ToolsProxy();
                            // WaitForWcf takes the proxy by ref, so the instance closed later is
                            // whichever one it leaves in toolsProxy.
                            if (ToolsProxy.WaitForWcf(ref toolsProxy))
                            {
                                // The external flag is held true only around the launch call; the
                                // finally resets it and closes the proxy even if the call throws.
                                ExternalStatus.SetExternalFlag(true);
                                try
                                {
                                    toolsProxy.LaunchProgramByVCAdmin(filePath, "", workingDir, bWatiForMainWinIdle);
                                }
                                finally
                                {
                                    ExternalStatus.SetExternalFlag(false);

                                    toolsProxy.Close();
                                }
                            }
                        }

                        // vrc finish event
                        if (VRCFinishEvent_ != null)
                        {
                            Action updateFunc = delegate
                            {
                                this.VRCFinishEvent_();
                            };
                            // Invoke blocks this worker until the handlers have run on the UI
                            // thread at DataBind priority, so the lock is released only
                            // afterwards.
                            AppCore.UIDispatcher.Invoke(updateFunc, System.Windows.Threading.DispatcherPriority.DataBind);
                        }
                    }
                    catch
                    {
                        // A failed launch still ends the run, so the page gets its layout back.
                        if (VRCFinishEvent_ != null)
                        {
                            // In the failure path BeginInvoke only queues the handlers, so the
                            // lock below may be released before they run.
                            AppCore.UIDispatcher.BeginInvoke((Action)delegate { this.VRCFinishEvent_(); }, System.Windows.Threading.DispatcherPriority.DataBind);
                        }
                    }

                    // Reached after both the normal and the caught-exception paths; the lock is
                    // released only if it is still held.
                    if (AppCore.StateManager.IsLocked(WelbeLio.StateManager.LockType.ResourceLock))
                    {
                        AppCore.StateManager.ReleaseLock(WelbeLio.StateManager.LockType.ResourceLock);
                    }
                }
            }
            );
            iThread.Start();
        }

        /// <summary>
        /// Returns the first existing candidate in this order: launcher.exe under Program Files,
        /// Program Files (x86), and a Windows subfolder, then vaiorecv.exe under Program Files
        /// (x86) and Program Files. If none exist, isExist is false and the result is an empty
        /// string.
        /// </summary>
        public string DoesVRCExist(ref bool isExist)
        {
            bool bExist = false;
            string strExeFile = "";

            string strVRCPath = @"c:\program files\sony\vaio recovery\launcher.exe";
            if (File.Exists(strVRCPath))
            {
                bExist = true; 
                strExeFile = strVRCPath;
            }
            else
            {
                strVRCPath = @"c:\program files (x86)\sony\vaio recovery\launcher.exe";
                if (File.Exists(strVRCPath))
                {
                    bExist = true; 
                    strExeFile = strVRCPath;
                }
                else
                {
                    strVRCPath = @"c:\windows\sonysys\vaio recovery\launcher.exe";
                    if (File.Exists(strVRCPath))
                    {
                        bExist = true; 
                        strExeFile = strVRCPath;
                    }
                    else
                    {
                        strVRCPath = @"c:\program files (x86)\sony\vaio recovery\vaiorecv.exe";
                        if (File.Exists(strVRCPath))
                        {
                            bExist = true;
                            strExeFile = strVRCPath;
                        }
                        else
                        {
                            strVRCPath = @"c:\program files\sony\vaio recovery\vaiorecv.exe";
                            if (File.Exists(strVRCPath))
                            {
                                bExist = true;
                                strExeFile = strVRCPath;
                            }
                        }
                    }
                }
            }

            isExist = bExist;
            return strExeFile;
        }
        #endregion

        /// <summary>
        /// Mirrors the probe order of DoesVRCExist. workingDir is the matching folder with a
        /// trailing backslash. For example, if only the x86 launcher exists, both outputs point
        /// there. If no candidate exists, filePath keeps the last path tried and workingDir stays
        /// empty.
        /// </summary>
        private void GetVRCParameter(ref string filePath, ref string workingDir)
        {
            string strPathVRCapp = string.Empty;
            string strFilePath;

            strFilePath = @"c:\program files\sony\vaio recovery\launcher.exe";
            if (File.Exists(strFilePath))
            {
                strPathVRCapp = @"c:\program files\sony\vaio recovery\";
            }
            else
            {
                strFilePath = @"c:\program files (x86)\sony\vaio recovery\launcher.exe";
                if (File.Exists(strFilePath))
                {
                    strPathVRCapp = @"c:\program files (x86)\sony\vaio recovery\";
                }
                else
                {
                    strFilePath = @"c:\windows\sonysys\vaio recovery\launcher.exe";
                    if (File.Exists(strFilePath))
                    {
                        strPathVRCapp = @"c:\windows\sonysys\vaio recovery\";
                    }
                    else
                    {
                        strFilePath = @"c:\program files (x86)\sony\vaio recovery\vaiorecv.exe";
                        if (File.Exists(strFilePath))
                        {
                            strPathVRCapp = @"c:\program files (x86)\sony\vaio recovery\";
                        }
                        else
                        {
                            strFilePath = @"c:\program files\sony\vaio recovery\vaiorecv.exe";
                            if (File.Exists(strFilePath))
                            {
                                strPathVRCapp = @"c:\program files\sony\vaio recovery\";
                            }
                        }
                    }
                }
            }

            filePath = strFilePath;
            workingDir = strPathVRCapp;
        }
    }
}
