/*
 * Runs disk discovery and disk tests by writing script commands to numbered links of an external
 * console and reading its replies line by line. All device state sits in the
 * PubDeclarations.myDevices table, used from index 1 to deviceCount. InitializeSTXConn loads the
 * script files and calls RunScript(0), whose discovery pass over SCSI, ATA and USB fills that
 * table. Later RunScript calls start tests through ProcessTest, which takes links for the devices
 * and sends the test command. The caller then polls ProcessRunningTests, which reads reply lines
 * per open link, updates progress and status, and on completion settles the outcome and frees the
 * link.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using DrasaRio.My;

namespace DrasaRio {

public class DalvetiaTools
{
    /// <summary>
    /// Handlers get the args by ref. GenericTest reads dialogResult and noRepair back from the same
    /// RepairEventArgs after the call to choose the repair argument, and a false dialogResult
    /// cancels that device's long USB run.
    /// </summary>
    public delegate void RepairEventHandler(object sender, ref RepairEventArgs e);

    /// <summary>
    /// Raised only by GenericTest for a long run on a USB device. With no handler attached, the
    /// long run starts at once without asking, with the repair argument left null.
    /// </summary>
    public RepairEventHandler repairEvent;

    /// <summary>
    /// The index is 1-based like the device table, so 0 and anything above deviceCount give an
    /// empty string. A device whose CurrentTest mentions "Unavailable" also reports an empty
    /// sub-test. Otherwise SubTest is returned as set by the Short Generic status parsing, which
    /// may be null after ProcessTest or AbortTests cleared it.
    /// </summary>
    public string GetSubTest(int index)
    {
        if (index > 0 & index <= PubDeclarations.deviceCount)
        {
            // The null check has to come first because Contains on a null CurrentTest would throw.
            if (PubDeclarations.myDevices[index].CurrentTest != null && PubDeclarations.myDevices[index].CurrentTest.Contains("Unavailable"))
            {
                return string.Empty;
            }
            else
            {
                return PubDeclarations.myDevices[index].SubTest;
            }
        }
        else
        {
            return string.Empty;
        }
    }

    public int GetDeviceCount()
    {
        return PubDeclarations.deviceCount;
    }

    /// <summary>
    /// Only the device at the given index changes; others keep their Selected flag, and an index
    /// outside 1..deviceCount changes nothing. Selected matters later: ProcessTestCompleted ignores
    /// unselected devices, so a device that is not selected gets no outcome recorded. IN_PROGRESS
    /// stays until that method overwrites resultCode.
    /// </summary>
    public void SelectDeviceForTesting(int index)
    {
        int num = PubDeclarations.deviceCount;

        for (int i = 1; i <= num; i++)
        {
            if (i == index)
            {
                PubDeclarations.myDevices[i].Selected = true;
                PubDeclarations.myDevices[i].Idle = true;
                PubDeclarations.myDevices[i].resultCode = PubDeclarations.ResultCodes.IN_PROGRESS;
            }
        }
    }

    /// <summary>
    /// Maps a numeric code to work: 0 runs discovery, 2 Inquiry, 3 and 4 short and long DST, 5
    /// SMART, 7 and 8 short and long generic, 12 firmware download and 13 format. Every other code,
    /// listed or not, does nothing and returns 0. Exceptions are logged to file and swallowed, so
    /// the caller only sees the return value, which comes from discovery alone.
    /// </summary>
    public int RunScript(int testFunction)
    {
        int returnValue = 0;

        switch (testFunction)
        {
            case 0:
                try
                {
                    returnValue = DeviceDiscovery();
                }
                catch (System.IO.FileLoadException ex)
                {
                    // FileLoadException is caught ahead of the general handler so the log can name
                    // the file that could not be loaded.
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Device Discovery", ex.Message + ex.FileName);
                }
                catch (BadImageFormatException ex)
                {
                    // BadImageFormatException gets its own entry with the file name and the
                    // exception type.
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Device Discovery", ex.FileName.ToString() + ex.GetType().ToString());
                }
                catch (Exception ex)
                {
                    // Any other failure logs its message and the method it was thrown from
                    // (TargetSite).
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Device Discovery", ex.Message + " " + ex.TargetSite.ToString() + " ");
                }
                break;
            case 18:
                break;
            case 2:
                try
                {
                    // Each case passes its own name to ProcessTest. These names are the ones
                    // ProcessTest matches, and they differ from the display names such as "Short
                    // DST" that the test starters later store in CurrentTest.
                    ProcessTest("Inquiry");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error occurred during Inquiry", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 3:
                try
                {
                    ProcessTest("ShortDST");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: DST", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 4:
                try
                {
                    ProcessTest("LongDST");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: DST", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 5:
                try
                {
                    ProcessTest("SMART");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: SMART", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 6:
                break;
            case 7:
                try
                {
                    ProcessTest("ShortGeneric");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Generic", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 8:
                try
                {
                    ProcessTest("LongGeneric");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Generic", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 9:
                break;
            case 10:
                break;
            case 11:
                break;
            case 12:
                try
                {
                    ProcessTest("FirmwareDownload");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Download", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 13:
                try
                {
                    ProcessTest("Format");
                }
                catch (Exception ex)
                {
                    CommonFunctions.LogExceptionToFile("RunScript Fatal Error: Format", ex.Message + " " + ex.TargetSite.ToString());
                }
                break;
            case 1:
                break;
            case 14:
                break;
            case 15:
                break;
            case 16:
                break;
            case 17:
                break;
            case 21:
                break;
            case 20:
                break;
        }

        return returnValue;
    }

    /// <summary>
    /// Stops running tests on all devices. Order matters: busy devices are deselected before the
    /// DST aborts are sent, so completions seen afterwards are ignored by ProcessTestCompleted;
    /// then busy devices are marked idle and logged, every link is quit and freed, and finally
    /// leftover console processes are killed.
    /// </summary>
    public void AbortTests()
    {
        // One device whose CurrentTest is exactly "Format" or "Download Firmware" makes the method
        // return before any device is touched, so those operations are not interrupted from here.
        for (int i = 1; i <= PubDeclarations.deviceCount; i++)
        {
            if (PubDeclarations.myDevices[i].CurrentTest == "Format" || PubDeclarations.myDevices[i].CurrentTest == "Download Firmware")
            {
                return;
            }
        }

        for (int i = 1; i <= PubDeclarations.deviceCount; i++)
        {
            // Because the first loop has already returned for any "Download Firmware" device, the
            // first test inside the parentheses holds here, so every device that is not idle is
            // deselected.
            if (!PubDeclarations.myDevices[i].Idle &&
                (PubDeclarations.myDevices[i].CurrentTest != "Download Firmware" ||
                 (PubDeclarations.myDevices[i].CurrentTest != "Short DST" && PubDeclarations.myDevices[i].bridge != "usb")))
            {
                PubDeclarations.myDevices[i].Selected = false;
            }
        }

        // Both bus-level DST aborts are sent once, for all devices, whatever tests are running.
        Device_General.AbortATADST();
        Device_General.AbortSCSIDST();
        
        for (int i = 1; i <= PubDeclarations.deviceCount; i++)
        {
            // Busy devices are set idle with progress reset to 0 and an abort line in their log.
            // USB drives reporting a unit serial log under that serial and the rest under Serial,
            // matching the file names used when tests start.
            if (!PubDeclarations.myDevices[i].Idle && PubDeclarations.myDevices[i].CurrentTest != "Download Firmware")
            {
                PubDeclarations.myDevices[i].Idle = true;
                PubDeclarations.myDevices[i].LinkStep = 0;
                if (PubDeclarations.myDevices[i].STXInterface == "usb" && !string.IsNullOrEmpty(PubDeclarations.myDevices[i].SCSIdeviceInfo.unitSerial))
                {
                    UtilityFunctions.LogToFile(PubDeclarations.myDevices[i].SCSIdeviceInfo.unitSerial + ".log",
                        PubDeclarations.myDevices[i].CurrentTest + " Aborted " + DateTime.Now.ToString(), PubDeclarations.myDevices[i]);
                }
                else
                {
                    UtilityFunctions.LogToFile(PubDeclarations.myDevices[i].Serial + ".log",
                                    PubDeclarations.myDevices[i].CurrentTest + " Aborted " + DateTime.Now.ToString(), PubDeclarations.myDevices[i]);
                    
                }
            }
        }
        
        // Links are released for every device; CloseStxConLink acts only when LinkNumber is 0 or
        // more, so devices without a link are skipped.
        for (int i = 1; i <= PubDeclarations.deviceCount; i++)
        {
            PubDeclarations.myDevices[i].SubTest = null;
            CloseStxConLink(i);
        }

        // Runs after the links have been told to quit, ending any console processes still alive.
        KillStxCon();
    }

    /// <summary>
    /// The other public methods rely on the device table this fills: it loads the encrypted script
    /// files into PubDeclarations and runs discovery. A non-zero discovery result returns early,
    /// before the command-line switches are read. The value returned is the one from RunScript(0).
    /// </summary>
    public int InitializeSTXConn(string[] args)
    {
        UtilityFunctions.InitUtilityVars();
        // WVC is switched on here unconditionally, which enables the ProcessFailedTest and
        // ProcessPassedTest calls in ProcessTestCompleted.
        PubDeclarations.WVC = true;

        // The script file paths below are relative, so the current directory has to point at
        // mainDirectory first.
        MyProject.Computer.FileSystem.CurrentDirectory = PubDeclarations.mainDirectory;

        // Each file is decrypted into its own ArrayList field, passed by ref so LoadEncryptedFile
        // can fill or replace it.
        LoadEncryptedFile(".\\Dalvetia\\STW.xss", ref PubDeclarations.runTimeFile);
        LoadEncryptedFile(".\\Dalvetia\\General.xss", ref PubDeclarations.loaderFileGeneral);
        LoadEncryptedFile(".\\Dalvetia\\LoaderATA.xss", ref PubDeclarations.loaderFileATA);
        LoadEncryptedFile(".\\Dalvetia\\LoaderSCSI.xss", ref PubDeclarations.loaderFileSCSI);
        LoadEncryptedFile(".\\Dalvetia\\LoaderUSB.xss", ref PubDeclarations.loaderFileUSB);
        LoadEncryptedFile(".\\Dalvetia\\IScanATA.xss", ref PubDeclarations.loaderFileIScanATA);

        int returnValue = RunScript(0);
        if (returnValue != 0)
        {
            return returnValue;
        }

        PubDeclarations.fso = Interaction.CreateObject("scripting.filesystemobject", "");
        PubDeclarations.AdvancedMenuOpen = false;
        PubDeclarations.os_fullName = MyProject.Computer.Info.OSFullName.ToString();

        // Switches are matched exactly in all-lower or all-upper case only, so a mixed-case
        // spelling such as "/Wvc" is not recognised. FORCEFAIL_X makes ProcessTestCompleted hand
        // passed tests to ProcessFailedTest.
        foreach (string arg in args)
        {
            if (arg == "/wvc" || arg == "/WVC")
            {
                PubDeclarations.DEVELOPER_WVC = true;
            }
            if (arg == "/forcefail_x" || arg == "/FORCEFAIL_X")
            {
                PubDeclarations.FORCEFAIL_X = true;
            }
        }

        UtilityFunctions.IntializeScanCodes();
        return returnValue;
    }

    /// <summary>
    /// Builds a 0-based copy of the 1-based table: device i goes to slot i-1. The array has
    /// deviceCount+1 slots, so the last slot stays null; with 2 devices the result is {model1,
    /// model2, null}.
    /// </summary>
    public string[] GetDevicesModels()
    {
        string[] array = new string[PubDeclarations.deviceCount + 1];
        int num = PubDeclarations.deviceCount;

        for (int i = 1; i <= num; i++)
        {
            array[i - 1] = PubDeclarations.myDevices[i].Model;
        }

        return array;
    }

    /// <summary>
    /// Same layout as GetDevicesModels. A USB device with a non-empty unit serial reports that
    /// serial instead of the drive Serial, the same choice used for its log file name.
    /// </summary>
    public string[] GetDevicesSerialNumbers()
    {
        string[] array = new string[PubDeclarations.deviceCount + 1];
        int num = PubDeclarations.deviceCount;

        for (int i = 1; i <= num; i++)
        {
            if (PubDeclarations.myDevices[i].STXInterface == "usb" && !string.IsNullOrEmpty(PubDeclarations.myDevices[i].SCSIdeviceInfo.unitSerial))
            {
                array[i - 1] = PubDeclarations.myDevices[i].SCSIdeviceInfo.unitSerial;
            }
            else
            {
                array[i - 1] = PubDeclarations.myDevices[i].Serial;
            }
        }

        return array;
    }

    /// <summary>
    /// Meant to be called repeatedly: each call handles one update line per device with an open
    /// link, so a test's progress arrives over many calls. When a line ends a test,
    /// ProcessTestCompleted drains the rest and records the outcome, and closing the link sets
    /// LinkNumber to -1 so later passes skip that device.
    /// </summary>
    public void ProcessRunningTests()
    {
        int num = PubDeclarations.deviceCount;

        for (int i = 1; i <= num; i++)
        {
            if (PubDeclarations.myDevices[i].LinkNumber >= 0)
            {
                bool testCompleted = false;

                testCompleted = ProcessDeviceUpdateStrings(i);

                if (testCompleted)
                {
                    ProcessTestCompleted(i);
                    CloseStxConLink(i);
                }
            }
        }
    }

    /// <summary>
    /// This function loops calling for STC updates and check for test completed updates.
    /// If a test completes, then we exit the loop and send back status true
    /// </summary>
    public bool ProcessRunningTestsDemo()
    {
        // Unlike ProcessRunningTests, the first completed device ends the pass, so devices after
        // it in the table wait for the next call.
        int num = PubDeclarations.deviceCount;

        for (int i = 1; i <= num; i++)
        {
            if (PubDeclarations.myDevices[i].LinkNumber >= 0)
            {
                bool testCompleted = false;

                testCompleted = ProcessDeviceUpdateStrings(i);

                if (testCompleted)
                {
                    ProcessTestCompleted(i);
                    CloseStxConLink(i);

                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Returns -1 for an index outside 1..deviceCount and -2 when CurrentTest mentions
    /// "Unavailable"; otherwise the numeric resultCode, which is IN_PROGRESS after
    /// SelectDeviceForTesting and is set by ProcessTestCompleted when the test ends. A null
    /// CurrentTest goes straight to resultCode.
    /// </summary>
    public int GetTestResult(int index)
    {
        if (index > 0 & index <= PubDeclarations.deviceCount)
        {
            if (PubDeclarations.myDevices[index].CurrentTest != null)
            {
                if (PubDeclarations.myDevices[index].CurrentTest.Contains("Unavailable"))
                {
                    return -2;
                }
                else
                {
                    return (int)PubDeclarations.myDevices[index].resultCode;
                }
            }
            else
            {
                return (int)PubDeclarations.myDevices[index].resultCode;
            }
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Returns LinkStep, the percentage kept by ProcessDeviceUpdateStrings from "[P]" lines: 100 on
    /// a "Complete" line, 0 on abort, on some Short Generic sub-test changes and when nothing is
    /// running. An index out of range gives -1.
    /// </summary>
    public int GetTestPercentage(int index)
    {
        if (index > 0 & index <= PubDeclarations.deviceCount)
        {
            return (int)PubDeclarations.myDevices[index].LinkStep;
        }
        else
        {
            return -1;
        }
    }

    /// <summary>
    /// Reads the number after the first "[%]" marker through to the end of the line, e.g. "[%]45"
    /// gives 45. int.Parse allows surrounding whitespace but throws on any other trailing text, so
    /// callers check IsOverallPercentage first and rely on the number closing the line.
    /// </summary>
    private object GetOverallPercentage(string message)
    {
        int result;

        int index = message.IndexOf("[%]");
        index = index + 3;
        string strRhs = message.Substring(index);
        result = int.Parse(strRhs);
        return result;
    }

    /// <summary>
    /// Same as GetOverallPercentage for the per-test "[P]" marker: "[P]60" gives 60.
    /// </summary>
    private object GetIndividualTestPercentage(string message)
    {
        int result;

        int index = message.IndexOf("[P]");
        index = index + 3;
        string strRhs = message.Substring(index);
        result = int.Parse(strRhs);
        return result;
    }

    private object IsIndividualTestPercentage(string message)
    {
        bool result = message.Contains("[P]");
        return result;
    }

    /// <summary>
    /// Returns 0 when the line has no "[P]" marker, so such lines never raise LinkStep, which only
    /// moves up in ProcessDeviceUpdateStrings.
    /// </summary>
    private object GetTestCompletionPercentage(string message)
    {
        bool flag = (bool)IsIndividualTestPercentage(message);
        int result = 0;

        if (flag)
        {
            result = (int)GetIndividualTestPercentage(message);
        }

        return result;
    }

    /// <summary>
    /// Returns 0 when there is no "[%]" marker; ProcessDeviceUpdateStrings treats only an exact 100
    /// as the end of the test.
    /// </summary>
    private object GetOverallCompletionPercentage(string message)
    {
        bool flag = (bool)IsOverallPercentage(message);
        int result = 0;

        if (flag)
        {
            result = (int)GetOverallPercentage(message);
        }

        return result;
    }

    /// <summary>
    /// Extracts an error code or message from a reply line with no progress marker, for
    /// ProcessDeviceUpdateStrings to store as status. Results: null for "[STXDIR]" lines, empty for
    /// "[[...]]" lines, the text between the first "[" and the first "]" for other bracketed lines,
    /// the whole line for a parser error or the format poll failure, and null for anything else.
    /// The caller treats null and empty alike as no error.
    /// </summary>
    private object LookInMessageForErrorCondition(string message)
    {
        object result = null;

        bool flag = (bool)IsOverallPercentage(message);
        bool flag2 = (bool)IsIndividualTestPercentage(message);

        // A line carrying either progress marker is never read as an error line and returns null.
        if (!flag & !flag2)
        {
            if (message.Contains("[STXDIR]"))
            {
                result = null;
            }
            else if (message.Contains("[[") & message.Contains("]]"))
            {
                result = "";
            }
            else if (message.Contains("[") & message.Contains("]"))
            {
                // InStr positions are 1-based, so the slice starts one past "[" and stops before
                // "]": for "abc [E12] x", "[" is at 5 and "]" at 9, giving Mid(message, 6, 3) =
                // "E12".
                int num3 = Strings.InStr(message, "[");
                int num4 = Strings.InStr(message, "]");
                result = Strings.Mid(message, num3 + 1, num4 - num3 - 1);
            }
            else if (message.Contains("Parser Error"))
            {
                result = message;
            }
            else if (message.Contains("FORMAT percent complete poll failed when issued to Drive"))
            {
                result = message;
            }
        }

        return result;
    }

    /// <summary>
    /// The delimiter and terminator are locals here, so whatever Get_Next_Line does to them through
    /// ref never reaches the caller's strings; its object result is converted to a string.
    /// </summary>
    private string GetNextLineFromStxCon(StxLinkManager links, int linkNumber, string delimiter, string terminator)
    {
        return Conversions.ToString(links.Get_Next_Line(linkNumber, ref delimiter, ref terminator));
    }

    /// <summary>
    /// Handles one reply line from a device's link and returns true when that line ends the test:
    /// an abort, an overall "[%]100", or a non-empty error status. Along the way it raises LinkStep
    /// and updates the time estimate, elapsed time, ModifiedMaxLba and test-specific fields. The
    /// not-running marker is passed as the terminator and compared afterwards, and a bare "\r\n"
    /// counts as no output.
    /// </summary>
    private bool ProcessDeviceUpdateStrings(int xd)
    {
        string NotRunningString = "<NOT_RUNNING></NOT_RUNNING>";
        string next_line = NotRunningString;
        bool commandCompleted = false;

        string delim = "\r\n";

        next_line = GetNextLineFromStxCon(PubDeclarations.myLinks, PubDeclarations.myDevices[xd].LinkNumber, delim, NotRunningString);

        // Only lines with content get the debug output, the closed-pipe check and an elapsed-time
        // update.
        if (!(next_line == NotRunningString || next_line == "\r\n"))
        {
            //////////////
            // Check for test completion and Errors
            if (next_line.Contains("[%]100"))
            {
                string tempDebugString;
                tempDebugString = xd.ToString();
                string tempDebugMessage = "[%]100 Terminator Found in ProcessDeviceUpdateStrings.";
                UtilityFunctions.DebugPrint(ref tempDebugString, ref tempDebugMessage);
            }

            if (next_line.Contains("Error"))
            {
                string tempDebugString;
                tempDebugString = xd.ToString();
                string tempDebugMessage = "Error Found in ProcessDeviceUpdateStrings.";
                UtilityFunctions.DebugPrint(ref tempDebugString, ref tempDebugMessage);
            }

            string tempDebugString3;
            tempDebugString3 = xd.ToString();
            UtilityFunctions.DebugPrint(ref tempDebugString3, ref next_line);

            // Check for STXCon/STW Pipeline failure
            if (UtilityFunctions.didPipeClose(next_line))
            {
                // A closed pipe is rewritten as "[%]100" so the checks below treat it as a normal
                // completion: the overall percentage parses as 100, and the error check returns
                // null because the line has a "[%]" marker.
                next_line = "[%]100";
            }

            //////////////
            // This section times the length that the test takes
            PubDeclarations.myDevices[xd].TestElapsedTime = DateAndTime.Now.Subtract(PubDeclarations.myDevices[xd].TestStartTime);
        }
        
        //////////////
        // Check for not running condition
        if (next_line == "<NOT_RUNNING></NOT_RUNNING>")
        {
            // With nothing running, progress and status are cleared and the method returns false.
            PubDeclarations.myDevices[xd].LinkStep = 0;
            PubDeclarations.myDevices[xd].status = null;
        }
        else if (next_line != "\r\n")
        {
            // A "Complete" line forces LinkStep to 100; the percentage check that follows yields 0
            // for it, so the 100 stays.
            if (next_line == "Complete")
            {
                PubDeclarations.myDevices[xd].LinkStep = 100;
            }

            int tempLinkStep = (int)GetTestCompletionPercentage(next_line);
            // LinkStep only moves up here: at 40, a "[P]35" line is ignored and "[P]60" sets 60.
            // The Short Generic sub-test changes below set it back to 0 so the next sub-test can
            // count up again.
            if(tempLinkStep > PubDeclarations.myDevices[xd].LinkStep)
            {
                PubDeclarations.myDevices[xd].LinkStep = tempLinkStep;

                // This section determines how much time is left that the test requires.
                // These calculations are rudimentary and will be off if there is a sudden spike or 
                // a sudden down tick in the percentage.
                if (PubDeclarations.myDevices[xd].CurrentTest == "Long Generic" || PubDeclarations.myDevices[xd].CurrentTest == "Long DST")
                {
                    // The remaining estimate removes the finished share from the full estimate:
                    // 1000 at step 25 gives 1000 - 1000 * 25 / 100.0 = 750, rounded to an int. It
                    // updates only when the percentage rises.
                    PubDeclarations.myDevices[xd].LongGenericTimeRemaining = (int)Math.Round( PubDeclarations.myDevices[xd].LongGenericEstimateTime - PubDeclarations.myDevices[xd].LongGenericEstimateTime * tempLinkStep / 100.0);
                }
            }

            //////////////
            // Check for an aborted test
            if (UtilityFunctions.didTestAbort(next_line))
            {
                // An abort ends the test at once, before the completion and error checks below
                // could overwrite status "Aborted".
                PubDeclarations.myDevices[xd].LinkStep = 0;
                PubDeclarations.myDevices[xd].status = "Aborted";
                commandCompleted = true;
                return commandCompleted;
            }
            
            //////////////
            // Check for completed test
            int overallCompleted = (int)GetOverallCompletionPercentage(next_line);
            // Only an exact overall 100 ends the test; other "[%]" values change nothing here.
            if (overallCompleted == 100)
            {
                commandCompleted = true;
            }

            //////////////
            // Check for completion hidden error condition
            PubDeclarations.myDevices[xd].status = (string)LookInMessageForErrorCondition(next_line);
            if (!string.IsNullOrEmpty(PubDeclarations.myDevices[xd].status))
            {
                commandCompleted = true;
            }
            
            //////////////
            // Common String reception code
            if (next_line.Contains("ModifiedMaxLba:"))
            {
                // Strings.Split with no delimiter splits on spaces and the second piece is kept:
                // "ModifiedMaxLba: 12345" gives "12345". A line with no space after the label has
                // no second piece.
                string[] tempStringArray = Strings.Split(next_line);
                PubDeclarations.myDevices[xd].ModifiedMaxLba = tempStringArray[1];
            }
            
            //////////////
            // Switch for test specific updates
            switch (PubDeclarations.myDevices[xd].CurrentTest)
            {
                case "Identify":
                    break;
                case "Inquiry":
                    // Inquiry replies are parsed into the device's info fields using RealInterface
                    // and also appended to driveInfo; ProcessMessageString turns progress lines
                    // into empty text before the append.
                    deviceInfoParse(ref PubDeclarations.myDevices[xd], next_line, PubDeclarations.myDevices[xd].RealInterface);

                    PubDeclarations.myDevices[xd].driveInfo += ProcessMessageString(next_line);
                    PubDeclarations.myDevices[xd].driveInfo += "\r\n";
                    break;
                case "Smart":
                    if (next_line.Contains("SMART"))
                    {
                        PubDeclarations.myDevices[xd].status = next_line;
                    }
                    break;
                case "Short Generic":
                    if (next_line.Contains("Status:"))
                    {
                        // InStr is 1-based and "Status:" is 7 characters, so colon + 8 skips the
                        // label and one space: "Status: Inner Scan" gives colon = 1 and the
                        // sub-test text from position 9. Mid's length may run past the end; Mid
                        // stops there.
                        int colon = Strings.InStr(next_line, "Status:");
                        string subtest = Strings.Mid(next_line, colon + 8, next_line.Length);
                        if (subtest == "Outer Scan")
                        {
                            PubDeclarations.myDevices[xd].SubTest = "Outer Scan";
                        }
                        else if (subtest == "Inner Scan")
                        {
                            // Inner Scan and Random Read restart progress at 0 because LinkStep
                            // otherwise only rises; Outer Scan keeps the current value.
                            PubDeclarations.myDevices[xd].LinkStep = 0;
                            PubDeclarations.myDevices[xd].SubTest = "Inner Scan";
                        }
                        else if (subtest == "Random Read")
                        {
                            PubDeclarations.myDevices[xd].LinkStep = 0;
                            PubDeclarations.myDevices[xd].SubTest = "Random Read";
                        }
                    }
                    break;
                case "Long Generic":
                    /////////////
                    // Log bad LBAs and count the errors
                    if (next_line.Contains("Bad LBA:"))
                    {
                        // Each bad-LBA line is written to the drive log, under the unit serial
                        // when one exists, and counted in errorCnt.
                        if (!string.IsNullOrEmpty(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial))
                        {
                            UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial + ".log", next_line, PubDeclarations.myDevices[xd]);
                        }
                        else
                        {
                            UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].Serial + ".log", next_line, PubDeclarations.myDevices[xd]);
                        }
                        PubDeclarations.myDevices[xd].errorCnt++;
                    }
                    break;
                case "Device Preferences":
                    // Device Preferences passes STXInterface rather than RealInterface to
                    // deviceInfoParse.
                    deviceInfoParse(ref PubDeclarations.myDevices[xd], next_line, PubDeclarations.myDevices[xd].STXInterface);
                    break;
            }
        }

        return commandCompleted;
    }

    /// <summary>
    /// Returns early unless the device is a Dalvetia drive and IsRMATest holds. The rmaLog object is
    /// created before those checks.
    /// </summary>
    private void ProcessFailedTest(PubDeclarations.deviceStruct mydevice)
    {
        RmaValidationCode rmaLog = new RmaValidationCode();

        if (!mydevice.IsDalvetia)
        {
            return;
        }

        if (Conversions.ToBoolean(UtilityFunctions.IsRMATest(mydevice)) == false)
        {
            return;
        }
    }

	private void ProcessPassedTest(PubDeclarations.deviceStruct mydevice)
	{
        if (!mydevice.IsDalvetia)
        {
            return;
        }

        if (Conversions.ToBoolean(UtilityFunctions.IsRMATest(mydevice)) == false)
        {
            return;
        }
    }

	/// <summary>
	/// Clears progress and selection and marks the device idle; resultCode and CurrentTest are left
	/// so GetTestResult can still report the last outcome.
	/// </summary>
	public void ClearTestInfo(int deviceNumber)
	{
        PubDeclarations.myDevices[deviceNumber].LinkStep = 0;
        PubDeclarations.myDevices[deviceNumber].Idle = true;
        PubDeclarations.myDevices[deviceNumber].Selected = false;
	}

	/// <summary>
	/// Settles a finished test for a selected device; unselected devices, such as those AbortTests
	/// deselected, are left untouched. A non-null status means aborted (when testAborted is set) or
	/// failed, and the link is then drained. With no status the result is unavailable, aborted or
	/// passed. Progress, selection and status are cleared at the end.
	/// </summary>
	private void ProcessTestCompleted(int xd)
	{
	    string ls;

        if (PubDeclarations.myDevices[xd].Selected)
        {
            // The ".ss" file named by Serial is removed at each completion of a selected device,
            // whatever the outcome.
            UtilityFunctions.EraseSSFileIfExists(PubDeclarations.myDevices[xd].Serial + ".ss");

            if (PubDeclarations.myDevices[xd].status != null)
            {
                if (PubDeclarations.myDevices[xd].testAborted)
                {
                    string logString = PubDeclarations.myDevices[xd].CurrentTest + " - Aborted " + DateTime.Now.ToString();
                    
                    if (PubDeclarations.myDevices[xd].STXInterface == "usb" && !string.IsNullOrEmpty(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial))
                    {
                        UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial + ".log", logString, PubDeclarations.myDevices[xd]);
                    }
                    else
                    {
                        UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].Serial + ".log", logString, PubDeclarations.myDevices[xd]);
                    }

                    // testAborted is cleared once the abort is logged so the next run starts from
                    // false.
                    PubDeclarations.myDevices[xd].testAborted = false;
                    PubDeclarations.myDevices[xd].resultCode = PubDeclarations.ResultCodes.ABORTED;
                }
                else
                {
                    PubDeclarations.myDevices[xd].resultCode = PubDeclarations.ResultCodes.FAIL;

                    string logString = PubDeclarations.myDevices[xd].CurrentTest + " - Fail " + DateTime.Now.ToString();
                    
                    if (PubDeclarations.myDevices[xd].STXInterface == "usb" && !string.IsNullOrEmpty(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial))
                    {
                        UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial + ".log", logString, PubDeclarations.myDevices[xd]);
                    }
                    else
                    {
                        UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].Serial + ".log", logString, PubDeclarations.myDevices[xd]);
                    }

                    // For spti devices the first eight characters of status are logged as four
                    // two-character fields: "0123ABCD" becomes "Sense Key: 0x01  Sense Code: 0x23
                    // Sense Qual: 0xAB FRU: 0xCD". Shorter statuses skip this line, and it always
                    // goes to the Serial log.
                    if (PubDeclarations.myDevices[xd].STXInterface == "spti" && PubDeclarations.myDevices[xd].status.Length >= 8)
                    {
                        string senseInformationString;
                        
                        senseInformationString = "Sense Key: 0x" + PubDeclarations.myDevices[xd].status[0] +
                                                PubDeclarations.myDevices[xd].status[1] + "  Sense Code: 0x" +
                                                PubDeclarations.myDevices[xd].status[2] + PubDeclarations.myDevices[xd].status[3] + " Sense Qual: 0x" +
                                                PubDeclarations.myDevices[xd].status[4] + PubDeclarations.myDevices[xd].status[5] + " FRU: 0x" +
                                                PubDeclarations.myDevices[xd].status[6] + PubDeclarations.myDevices[xd].status[7];
                        UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].Serial + ".log", senseInformationString, PubDeclarations.myDevices[xd]);
                    }

                    // InitializeSTXConn sets WVC, so this call happens in normal runs.
                    if (PubDeclarations.WVC)
                    {
                        ProcessFailedTest(PubDeclarations.myDevices[xd]);
                    }
                }

                // Output up to the "[%]100" terminator is read and discarded before the link is
                // closed. The wait ends on a line equal to exactly "[%]100", or on an abort or
                // closed-pipe line, which is rewritten to that terminator; otherwise the loop
                // keeps reading.
                if (PubDeclarations.myDevices[xd].LinkNumber >= 0)
                {
                    ls = GetNextLineFromStxCon(PubDeclarations.myLinks, PubDeclarations.myDevices[xd].LinkNumber, "\r\n", "[%]100");

                    if (ls.Contains("[%]100"))
                    {
                        string tempDebugString = xd.ToString();
                        string tempDebugMessage = "[%]100 Terminator Found in ProcessTestCompleted, section 1.";
                        UtilityFunctions.DebugPrint(ref tempDebugString, ref tempDebugMessage);
                    }

                    if (ls.Contains("Error"))
                    {
                        string tempDebugString = xd.ToString();
                        string tempDebugMessage = "Error Found in ProcessTestCompleted, section 1.";
                        UtilityFunctions.DebugPrint(ref tempDebugString, ref tempDebugMessage);
                    }

                    while (ls != "[%]100")
                    {
                        // The wait uses "[%]100" as both delimiter and terminator, instead of the
                        // line break used for the first read.
                        ls = GetNextLineFromStxCon(PubDeclarations.myLinks, PubDeclarations.myDevices[xd].LinkNumber, "[%]100", "[%]100");

                        if (ls.Contains("Error"))
                        {
                            string tempDebugString = xd.ToString();
                            string tempDebugMessage = "Error Found in ProcessTestCompleted, section 2.";
                            UtilityFunctions.DebugPrint(ref tempDebugString, ref tempDebugMessage);
                        }
                        
                        if (UtilityFunctions.didTestAbort(ls))
                        {
                            ls = "[%]100";
                        }

                        if (UtilityFunctions.didPipeClose(ls))
                        {
                            ls = "[%]100";
                        }

                        string waitDebugString = "Wait for [%]100" + xd + "\\n";
                        UtilityFunctions.DebugPrint(ref waitDebugString, ref ls);

                        if (ls.Contains("[%]100"))
                        {
                            string tempDebugString = xd.ToString();
                            string tempDebugMessage = "[%]100 Terminator Found in ProcessTestCompleted, section 2.";
                            UtilityFunctions.DebugPrint(ref tempDebugString, ref tempDebugMessage);
                        }
                    }
                }
            }
            else if (PubDeclarations.myDevices[xd].CurrentTest == "Test Unavailable")
            {
                // With no status, a CurrentTest of exactly "Test Unavailable" is recorded as
                // unavailable rather than passed.
                PubDeclarations.myDevices[xd].resultCode = PubDeclarations.ResultCodes.UNAVAILABLE;
            }
            else if (PubDeclarations.myDevices[xd].testAborted)
            {
                PubDeclarations.myDevices[xd].resultCode = PubDeclarations.ResultCodes.ABORTED;
                
                string logString = PubDeclarations.myDevices[xd].CurrentTest + " - Aborted " + DateTime.Now.ToString();
                
                if (PubDeclarations.myDevices[xd].STXInterface == "usb" && !string.IsNullOrEmpty(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial))
                {
                    UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial + ".log", logString, PubDeclarations.myDevices[xd]);
                }
                else
                {
                    UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].Serial + ".log", logString, PubDeclarations.myDevices[xd]);
                }
            }
            else
            {
                PubDeclarations.myDevices[xd].resultCode = PubDeclarations.ResultCodes.PASS;

                // A "Random Read" test name is logged as "Short Generic".
                if (PubDeclarations.myDevices[xd].CurrentTest == "Random Read")
                {
                    PubDeclarations.myDevices[xd].CurrentTest = "Short Generic";
                }
                
                string logString = PubDeclarations.myDevices[xd].CurrentTest + " - Pass " + DateTime.Now.ToString();
                
                if (PubDeclarations.myDevices[xd].STXInterface == "usb" && !string.IsNullOrEmpty(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial))
                {
                    UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].SCSIdeviceInfo.unitSerial + ".log", logString, PubDeclarations.myDevices[xd]);
                }
                else
                {
                    UtilityFunctions.LogToFile(PubDeclarations.myDevices[xd].Serial + ".log", logString, PubDeclarations.myDevices[xd]);
                }

                if (PubDeclarations.WVC)
                {
                    // With FORCEFAIL_X set, the resultCode stays PASS but the device is handed to
                    // ProcessFailedTest.
                    if (PubDeclarations.FORCEFAIL_X)
                    {
                        ProcessFailedTest(PubDeclarations.myDevices[xd]);
                    }
                    else
                    {
                        ProcessPassedTest(PubDeclarations.myDevices[xd]);
                    }
                }

            }

            // resultCode is kept; only progress, selection and status are reset.
            ClearTestInfo(xd);
            PubDeclarations.myDevices[xd].status = null;
        }
	}

	/// <summary>
	/// Ends every process whose main module name is STXCON.EXE, compared in upper case. Reading
	/// MainModule can throw for processes the caller may not inspect or that have already exited,
	/// so each process is tried on its own and failures are passed over.
	/// </summary>
	private void KillStxCon()
	{
		System.Diagnostics.Process[] tmpList = System.Diagnostics.Process.GetProcesses();

        foreach (System.Diagnostics.Process tmpProcess in tmpList)
        {
            try
            {
                if (tmpProcess.MainModule.ModuleName.ToUpper() == "STXCON.EXE")
                {
                    tmpProcess.Kill();
                }
            }
            catch (Exception ex)
            {
                // The main module of some processes cannot be read; skip them.
            }
        }

    }

	/// <summary>
	/// Sends "quit(0);" to the device's link, returns the link to myLinks and sets LinkNumber to
	/// -1. With LinkNumber already negative it does nothing, so a second call changes nothing.
	/// </summary>
	private void CloseStxConLink(int xd)
	{
	    string tempString;
        
        if (PubDeclarations.myDevices[xd].LinkNumber >= 0)
        {
            tempString = "quit(0);";
            StxLinkCommunication.Link_Write_With_Execute(PubDeclarations.myDevices[xd].LinkNumber, ref tempString);
            PubDeclarations.myLinks.FreeLink(ref PubDeclarations.myDevices[xd].LinkNumber);
            PubDeclarations.myDevices[xd].LinkNumber = -1;
        }
	}

	/// <summary>
	/// Starts the named test on every device in the table, selected or not, using the names
	/// RunScript passes. Sub-test text is cleared for all devices first. For every test except
	/// Inquiry, each device takes a free link and gets its interface script and device selection
	/// before the test command.
	/// </summary>
	private void ProcessTest(string test)
	{
        string debugFunctionName = "ProcessTest";
        UtilityFunctions.DebugPrint(ref debugFunctionName, ref test);

        for (int i = 1; i <= PubDeclarations.deviceCount; i++)
        {
            PubDeclarations.myDevices[i].SubTest = null;
        }

        for (int i = 1; i <= PubDeclarations.deviceCount; i++)
        {
            if (test != "Inquiry")
            {
                // A negative link number means no link was free; the device is skipped and keeps
                // that negative LinkNumber, so ProcessRunningTests does not poll it.
                PubDeclarations.myDevices[i].LinkNumber = Conversions.ToInteger(PubDeclarations.myLinks.GetAvailableLink());

                if (PubDeclarations.myDevices[i].LinkNumber < 0 & test != "Inquiry")
                {
                    continue;
                }

                //  Select our Device with IDENT
                //////////////////////////////////////////////////////
                SelectInterfaceAndLoadScript(ref PubDeclarations.myDevices[i]);

            }

            // Names without a case here send no command.
            switch (test)
            {
                case "SMART":
                    SmartCheckTest(ref PubDeclarations.myDevices[i]);
                    break;
                case "ShortDST":
                    DSTTest("Short", ref PubDeclarations.myDevices[i]);
                    break;
                case "LongDST":
                    DSTTest("Long", ref PubDeclarations.myDevices[i]);
                    break;
                case "ShortGeneric":
                    GenericTest("Short", ref PubDeclarations.myDevices[i]);
                    break;
                case "LongGeneric":
                    GenericTest("Long", ref PubDeclarations.myDevices[i]);
                    break;
                case "Format":
                case "FirmwareDownload":
                    // No command is sent for these, so the link is given back at once.
                    CloseStxConLink(i);
                    break;
            }
        }
    }

    /// <summary>
    /// Only apti and spti devices are selected by number on the link, with "d=&lt;Device&gt;;" then
    /// "ident();", written without executing, ahead of the test command sent next with
    /// Link_Write_With_Execute. USB commands carry the device number in their own arguments
    /// instead.
    /// </summary>
    private void SelectDeviceWithIdent(ref PubDeclarations.deviceStruct myDevice)
    {
        if (myDevice.STXInterface == "apti" || myDevice.STXInterface == "spti")
        {
            string ident = "d=" + myDevice.Device + ";";
            StxLinkCommunication.Link_Write(myDevice.LinkNumber, ref ident);
            ident = "ident();";
            StxLinkCommunication.Link_Write(myDevice.LinkNumber, ref ident);
        }
    }

    /// <summary>
    /// Loads the interface's script into the link before the device selection is written;
    /// ProcessTest calls this once per device per test.
    /// </summary>
    private void SelectInterfaceAndLoadScript(ref PubDeclarations.deviceStruct myDevice)
    {
        UtilityFunctions.LoadScriptFileToStxCon(myDevice.LinkNumber, myDevice.STXInterface);
        SelectDeviceWithIdent(ref myDevice);
    }

    /// <summary>
    /// SMART sends the same ATASmartTrip command whatever the interface and counts the device in
    /// drivesRun.
    /// </summary>
    private void SmartCheckTest(ref PubDeclarations.deviceStruct mydevice)
    {
        mydevice.CurrentTest = "SMART";
        mydevice.LoggedProcess = false;
        
        string smartTripCmdString;
        smartTripCmdString = "ATASmartTrip();";
        StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref smartTripCmdString);
        PubDeclarations.drivesRun++;
    }

    /// <summary>
    /// Sets CurrentTest to "Short DST" or "Long DST", logs the start and sends the command for the
    /// device's interface; drivesRun is incremented even when no interface branch matches.
    /// </summary>
    private void DSTTest(string testType, ref PubDeclarations.deviceStruct mydevice)
    {
        if (testType == "Short")
        {
            mydevice.CurrentTest = "Short DST";
        }
        else
        {
            mydevice.CurrentTest = "Long DST";
        }
        
        mydevice.LoggedProcess = false;
        
        string logString = mydevice.CurrentTest + " - Started " + DateTime.Now.ToString();
        
        if (mydevice.STXInterface == "usb" && !string.IsNullOrEmpty(mydevice.SCSIdeviceInfo.unitSerial))
        {
            UtilityFunctions.LogToFile(mydevice.SCSIdeviceInfo.unitSerial + ".log", logString, mydevice);
        }
        else
        {
            UtilityFunctions.LogToFile(mydevice.Serial + ".log", logString, mydevice);
        }

        // USB devices switch the link to spti first and then run USBDST with the device number and
        // 1 for short or 2 for long; apti and spti devices receive the same DST("short") or
        // DST("long") text.
        if (mydevice.STXInterface == "usb")
        {
            string tempCmdString;
            tempCmdString = "use spti;";
            StxLinkCommunication.Link_Write(mydevice.LinkNumber, ref tempCmdString);
            if (testType == "Short")
            {
                tempCmdString = "USBDST(" + mydevice.Device + ",1);";
                StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
            }
            else if (testType == "Long")
            {
                tempCmdString = "USBDST(" + mydevice.Device + ",2);";
                StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
            }
        }
        else if (mydevice.STXInterface == "spti" && testType == "Short")
        {
            string tempCmdString;
            tempCmdString = "DST(\"short\");";
            StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
        }
        else if (mydevice.STXInterface == "spti" && testType == "Long")
        {
            string tempCmdString;
            tempCmdString = "DST(\"long\");";
            StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
        }
        else if (mydevice.STXInterface == "apti" && testType == "Short")
        {
            string tempCmdString;
            tempCmdString = "DST(\"short\");";
            StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
        }
        else if (mydevice.STXInterface == "apti" && testType == "Long")
        {
            string tempCmdString;
            tempCmdString = "DST(\"long\");";
            StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
        }
        
        PubDeclarations.drivesRun++;
    }

    /// <summary>
    /// Sets CurrentTest, logs a line built from DescriptiveLogEntry and sends the verify or generic
    /// command. A long run resets LongGenericTimeRemaining to the full estimate so
    /// ProcessDeviceUpdateStrings can count it down. For a long USB run a handler on repairEvent
    /// may cancel it or choose repair.
    /// </summary>
    private void GenericTest(string testType, ref PubDeclarations.deviceStruct mydevice)
    {
        if (testType == "Short")
        {
            mydevice.CurrentTest = "Short Generic";
        }
        else
        {
            mydevice.CurrentTest = "Long Generic";
            mydevice.LongGenericTimeRemaining = mydevice.LongGenericEstimateTime;
        }

        mydevice.LoggedProcess = true;

        string logString = mydevice.CurrentTest + " - " + UtilityFunctions.getLogFromDescription(mydevice.DescriptiveLogEntry);

        if (mydevice.STXInterface == "usb" && mydevice.SCSIdeviceInfo.unitSerial != null)
        {
            UtilityFunctions.LogToFile(mydevice.SCSIdeviceInfo.unitSerial + ".log", logString, mydevice);
        }
        else
        {
            UtilityFunctions.LogToFile(mydevice.Serial + ".log", logString, mydevice);
        }
        
        if (mydevice.STXInterface == "usb")
        {
            string repair = null;
            string eraseSetting = null;
            if (testType == "Short")
            {
                string tempCmdString;
                // Short USB verify differs only in its fourth argument: 200000 for preBoot devices
                // and 1500000 otherwise.
                if (mydevice.preBoot)
                {
                    tempCmdString = "USBVerify(" + mydevice.Device + ", 1, 0, 200000, false, 200);\r\n";
                }
                else
                {
                    tempCmdString = "USBVerify(" + mydevice.Device + ", 1, 0, 1500000, false, 200);\r\n";
                }
                StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
            }

            else if (repairEvent != null)
            {
                // A handler is asked first. If it returns dialogResult false, the device is
                // deselected and the method returns before any command is sent and before
                // drivesRun is counted.
                repair = "false";
                eraseSetting = "false";
                
                string logMessage = ">>>";
                
                RepairEventArgs tempEvent = new RepairEventArgs(logMessage);
                repairEvent(this, ref tempEvent);

                if (tempEvent.dialogResult)
                {
                    // noRepair picks "false", otherwise "true"; both are lower-case literals
                    // placed straight into the command text.
                    if (tempEvent.noRepair)
                    {
                        repair = "false";
                        eraseSetting = "false";
                    }
                    else
                    {
                        repair = "true";
                        eraseSetting = "false";
                    }

                    // Repair is allowed only for Dalvetia drives unless techOverRide is set.
                    if (!mydevice.IsDalvetia & !PubDeclarations.techOverRide)
                    {
                        repair = "false";
                    }

                    ExecuteUSBVerifyLong(ref mydevice, repair, "200");
                }
                else
                {
                    mydevice.Selected = false;
                    return;
                }
            }
            else
            {
                ExecuteUSBVerifyLong(ref mydevice, repair, "200");
            }
        }
        else
        {
            // Non-USB devices run the ShortGeneric or LongGeneric script function with no
            // arguments.
            if (testType == "Short")
            {
                string tempCmdString;
                tempCmdString = "ShortGeneric();";
                StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
            }
            else
            {
                string tempCmdString;
                tempCmdString = "LongGeneric();";
                StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref tempCmdString);
            }
        }
        
        PubDeclarations.drivesRun++;
    }

    /// <summary>
    /// Builds the long USB verify command with 2 as its second argument (the short run uses 1):
    /// preBoot devices use the fixed bound 200000 and others their MaxLba. For device 3, MaxLba
    /// 1000, repair "true" and maxErrorCount "200" the text is "USBVerify(3, 2, 0, 1000,
    /// true,200);".
    /// </summary>
    private void ExecuteUSBVerifyLong(ref PubDeclarations.deviceStruct mydevice, string repair, string maxErrorCount)
    {
        if (mydevice.preBoot)
        {
            string longGenCmdString;
            longGenCmdString = "USBVerify(" + mydevice.Device + ", 2, 0, 200000, " + repair + "," + maxErrorCount + ");";
            StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref longGenCmdString);
        }
        else
        {
            string longGenCmdString;
            longGenCmdString = "USBVerify(" + mydevice.Device + ", 2, 0, " + mydevice.MaxLba + ", " + repair + "," + maxErrorCount + ");";
            StxLinkCommunication.Link_Write_With_Execute(mydevice.LinkNumber, ref longGenCmdString);
        }
    }

    /// <summary>
    /// Rebuilds the device table on one link: deviceCount is reset to 0 and the SCSI, ATA and USB
    /// passes append in that order. Because ProcessSingleDevice drops a serial already in the
    /// table, a drive seen by an earlier pass keeps that entry. The link is quit and freed at the
    /// end, and the result is 0.
    /// </summary>
    private int DeviceDiscovery()
    {
        int linkNumber = Conversions.ToInteger(PubDeclarations.myLinks.GetAvailableLink());
        
        PubDeclarations.deviceCount = 0;

        DeviceDiscoverySCSI(linkNumber);
        DeviceDiscoveryATA(linkNumber);
        DeviceDiscoveryUSB(linkNumber);

        string endScriptString;
        endScriptString = "quit(0);";
        StxLinkCommunication.Link_Write_With_Execute(linkNumber, ref endScriptString);
        PubDeclarations.myLinks.FreeLink(ref linkNumber);
        return 0;
    }

    private object IsOverallPercentage(string message)
    {
        bool result = message.Contains("[%]");
        return result;
    }

    /// <summary>
    /// Returns the line unchanged unless it holds a "[%]" marker, in which case it returns an empty
    /// string, so progress lines stay out of driveInfo.
    /// </summary>
    private object ProcessMessageString(string message)
    {
        bool flag = (bool)IsOverallPercentage(message);
        
        if (!flag)
        {
            return message;
        }
        else
        {
            return "";
        }
    }
    
    /// <summary>
    /// Builds one device from a "Dev:" line, then reads reply lines, skipping bare line breaks, to
    /// look at the line that follows. A device-information line that deviceInfoParse rejects is
    /// added to driveInfo and a line break returned; any other line is returned so
    /// WaitForAndParseDeviceDiscovery can handle it next, which keeps a following "Dev:" line from
    /// being lost.
    /// </summary>
    private string ProcessSingleDevice(string deviceString, string interfaceString, string interfaceDebugString, int linkNumber)
    {

        PubDeclarations.deviceStruct mydevice = default(PubDeclarations.deviceStruct);
        string delim = "\r\n", GetNext_Line = delim;
        string NotRunningString = "<PIPE_IS_CLOSED></PIPE_IS_CLOSED>";
        bool isUniqueDevice = false;

        //
        // If this is a new device we add it to the pile.
        //
        if ((bool)deviceparse(deviceString, interfaceString, ref mydevice))
        {
            isUniqueDevice = true;
        }

        // GetNext_Line starts as the delimiter so the loop reads at least once.
        while (GetNext_Line == delim)
        {
            GetNext_Line = GetNextLineFromStxCon(PubDeclarations.myLinks, linkNumber, delim, NotRunningString);

            if (GetNext_Line.Contains("[%]100"))
            {
                string tempDebugMessage = "[%]100 Terminator Found in ProcessSingleDevice.";
                UtilityFunctions.DebugPrint(ref deviceString, ref tempDebugMessage);
            }

            if (GetNext_Line.Contains("Error"))
            {
                string tempDebugMessage = "Error Found in ProcessSingleDevice.";
                UtilityFunctions.DebugPrint(ref deviceString, ref tempDebugMessage);
            }
        }

        bool dProperty = (bool)IsDeviceInformationString(ref GetNext_Line);

        // deviceInfoParse uses the RealInterface that deviceparse has just set; info lines it
        // accepts fill the struct and are returned rather than added to driveInfo.
        if (dProperty && (bool)deviceInfoParse(ref mydevice, GetNext_Line, mydevice.RealInterface) == false)
        {
            mydevice.driveInfo += ProcessMessageString(GetNext_Line);
            mydevice.driveInfo += "\r\n";
            GetNext_Line = delim;
        }
        
        //
        // The following code block runs exactly once per device.
        // If a device is unique we add it to the Drive Library.
        //
        if (isUniqueDevice)
        {
            // A device is added only if its Serial is not in the table yet. Since blank serials
            // become "--------", a second drive with no serial is dropped as a duplicate.
            bool preExistingDevice = false;

            for (int i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (mydevice.Serial == PubDeclarations.myDevices[i].Serial)
                {
                    preExistingDevice = true;
                }
            }

            if (!preExistingDevice)
            {
                // The table is 1-based: the count goes up first and the device is stored at the
                // new count, leaving index 0 unused.
                PubDeclarations.deviceCount++;
                PubDeclarations.myDevices[PubDeclarations.deviceCount] = mydevice;
            }
        }
        return GetNext_Line;
    }

    private object IsDeviceString(ref string stxMessage)
    {
        if (stxMessage.Contains("Dev:"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    private object IsDeviceInformationString(ref string stxMessage)
    {
        if (stxMessage.Contains("Device Information:"))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Takes the value between a label's end and the next label: start 24 and nextLocation 40 give
    /// 16 characters. When the next label is missing (0) or comes earlier, the length falls to 1,
    /// so one character is taken. Mid returns an empty string when start is past the end.
    /// </summary>
    private string GetInformationField(string devString, int start, int nextLocation)
    {
        int length = nextLocation - start;
        if (length <= 0)
        {
            length = 1;
        }
        return Strings.Mid(devString, start, length);
    }

    /// <summary>
    /// Fills a device's info fields from a "Device Information:" line and returns false for any
    /// other line. SCSI, FC and SAS lines are read label by label; SATA and PATA lines need "HPA:"
    /// or the result is false. Any other interface value returns true without reading a field. A
    /// false result makes ProcessSingleDevice append the line to driveInfo.
    /// </summary>
    private object deviceInfoParse(ref PubDeclarations.deviceStruct device, string devString, string stxInterface)
    {
        if (!(bool)IsDeviceInformationString(ref devString))
        {
            return false;
        }

        if (stxInterface == "SCSI" || stxInterface == "FC" || stxInterface == "SAS")
        {
            // InStr gives 1-based positions and 0 for absent labels. The offsets added below skip
            // each label (for the temperature, the label and one more character): "Peripheral
            // Device Type:" is 23 characters, so a label at position 1 gives a value from 24.
            int peripheralLoc = Strings.InStr(devString, "Peripheral Device Type:");
            int vendorLoc = Strings.InStr(devString, "Vendor ID:");
            int productLoc = Strings.InStr(devString, "Product ID:");
            int revisionLoc = Strings.InStr(devString, "Product Revision Level:");
            int copyrightLoc = Strings.InStr(devString, "Copyright Notice:");
            int capacityLoc = Strings.InStr(devString, "Capacity (Blocks):");
            int haLoc = Strings.InStr(devString, "HA or RAID Details:");
            int blockSizeLoc = Strings.InStr(devString, "Block Size (Bytes):");
            int scsiFwLoc = Strings.InStr(devString, "SCSI Firmware Release Number:");
            int ramReleaseLoc = Strings.InStr(devString, "Servo RAM Release Number:");
            int romReleaseLoc = Strings.InStr(devString, "Servo ROM Release Number:");
            int ramDateLoc = Strings.InStr(devString, "Servo RAM Release Date:");
            int romDateLoc = Strings.InStr(devString, "Servo ROM Release Date:");
            int pohLoc = Strings.InStr(devString, "Power-On Hours:");
            int dstHoursLoc = Strings.InStr(devString, "Hours Since Last DST:");
            int temperatureLoc = Strings.InStr(devString, "Drive Temperature(C)");
            int safeToWriteLoc = Strings.InStr(devString, "Safe To Write:");
            int wceLoc = Strings.InStr(devString, "WCE:");
            int rcdLoc = Strings.InStr(devString, "RCD:");
            int pmLoc = Strings.InStr(devString, "PM:");
            int awreLoc = Strings.InStr(devString, "AWRE:");
            int arreLoc = Strings.InStr(devString, "ARRE:");
            int dexcptLoc = Strings.InStr(devString, "DEXCPT:");
            int wwnLoc = Strings.InStr(devString, "WWN:");

            if (peripheralLoc != 0)
            {
                // Each field ends where the next label in this fixed order begins, so values keep
                // any padding between their label and the next one.
                device.SCSIdeviceInfo.peripheralDeviceType = GetInformationField(devString, peripheralLoc + 23, vendorLoc);
            }
            if (vendorLoc != 0)
            {
                device.SCSIdeviceInfo.vendorId = GetInformationField(devString, vendorLoc + 10, productLoc);
            }
            if (productLoc != 0)
            {
                device.SCSIdeviceInfo.productID = GetInformationField(devString, productLoc + 11, revisionLoc);
            }
            if (revisionLoc != 0)
            {
                device.SCSIdeviceInfo.productRevLevel = GetInformationField(devString, revisionLoc + 23, copyrightLoc);
            }
            if (copyrightLoc != 0)
            {
                device.SCSIdeviceInfo.copyright = GetInformationField(devString, copyrightLoc + 17, capacityLoc);
            }
            if (capacityLoc != 0)
            {
                device.SCSIdeviceInfo.capacity = GetInformationField(devString, capacityLoc + 18, blockSizeLoc);
            }
            if (blockSizeLoc != 0)
            {
                device.SCSIdeviceInfo.blockSize = GetInformationField(devString, blockSizeLoc + 19, haLoc);
            }
            if (haLoc != 0)
            {
                device.SCSIdeviceInfo.ha = GetInformationField(devString, haLoc + 19, scsiFwLoc);
            }
            if (scsiFwLoc != 0)
            {
                device.SCSIdeviceInfo.scsifw = GetInformationField(devString, scsiFwLoc + 29, ramReleaseLoc);
            }
            if (ramReleaseLoc != 0)
            {
                device.SCSIdeviceInfo.ramrelease = GetInformationField(devString, ramReleaseLoc + 25, romReleaseLoc);
            }
            if (romReleaseLoc != 0)
            {
                device.SCSIdeviceInfo.romrelease = GetInformationField(devString, romReleaseLoc + 25, ramDateLoc);
            }
            if (ramDateLoc != 0)
            {
                device.SCSIdeviceInfo.ramdate = GetInformationField(devString, ramDateLoc + 23, romDateLoc);
            }
            if (romDateLoc != 0)
            {
                if (pohLoc != 0)
                {
                    // The ROM date ends at the first label present among Power-On Hours, Hours
                    // Since Last DST and Drive Temperature; with none of them it is left unset.
                    device.SCSIdeviceInfo.romdate = Strings.Mid(devString, romDateLoc + 23, pohLoc - (romDateLoc + 23));
                }
                else if (dstHoursLoc != 0)
                {
                    device.SCSIdeviceInfo.romdate = Strings.Mid(devString, romDateLoc + 23, dstHoursLoc - (romDateLoc + 23));
                }
                else if (temperatureLoc != 0)
                {
                    device.SCSIdeviceInfo.romdate = Strings.Mid(devString, romDateLoc + 23, temperatureLoc - (romDateLoc + 23));
                }
            }
            if (pohLoc != 0)
            {
                // Conversion.Val reads the leading number, stops at the first non-numeric
                // character and gives 0 when there is none: " 1234 " gives 1234.
                device.poh = (int)Math.Round(Conversion.Val(GetInformationField(devString, pohLoc + 15, dstHoursLoc)));
            }
            if (dstHoursLoc != 0)
            {
                device.SCSIdeviceInfo.hoursSinceDST = GetInformationField(devString, dstHoursLoc + 21, safeToWriteLoc);
            }
            if (temperatureLoc != 0)
            {
                device.temperature = (int)Math.Round(Conversion.Val(GetInformationField(devString, temperatureLoc + 21, safeToWriteLoc)));
            }
            if (safeToWriteLoc != 0)
            {
                // One-character flags: the character straight after the label is read with Val, so
                // "WCE:1" sets true and "WCE:0", a space or a letter sets false.
                device.SafeToWrite = Conversion.Val(Strings.Mid(devString, safeToWriteLoc + 14, 1)) != 0;
            }
            if (wceLoc != 0)
            {
                device.wce = Conversion.Val(Strings.Mid(devString, wceLoc + 4, 1)) != 0;
            }
            if (rcdLoc != 0)
            {
                device.rcd = Conversion.Val(Strings.Mid(devString, rcdLoc + 4, 1)) != 0;
            }
            if (pmLoc != 0)
            {
                device.pm = Conversion.Val(Strings.Mid(devString, pmLoc + 3, 1)) != 0;
            }
            if (awreLoc != 0)
            {
                device.awre = Conversion.Val(Strings.Mid(devString, awreLoc + 5, 1)) != 0;
                return false;
            }
            if (arreLoc != 0)
            {
                device.arre = Conversion.Val(Strings.Mid(devString, arreLoc + 5, 1)) != 0;
            }
            if (dexcptLoc != 0)
            {
                device.dexcpt = Conversion.Val(Strings.Mid(devString, dexcptLoc + 7, 1)) != 0;
            }
            if (wwnLoc != 0)
            {
                // The WWN is taken as a fixed 17 characters starting right after "WWN:".
                device.SCSIdeviceInfo.wwn = Strings.Mid(devString, wwnLoc + 4, 17);
            }
        }
        else if (stxInterface == "SATA" || stxInterface == "PATA")
        {
            // "HPA:" gates the ATA parse; a line without it returns false so ProcessSingleDevice
            // keeps it in driveInfo instead.
            int location = Strings.InStr(devString, "HPA:");
            if (location != 0)
            {
                device.ATAdeviceInfo.hpa = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 4, 1)));
            }
            else
            {
                return false;
            }

            location = Strings.InStr(devString, "PM:");
            if (location != 0)
            {
                device.ATAdeviceInfo.pm = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 3, 1)));
            }

            location = Strings.InStr(devString, "SM:");
            if (location != 0)
            {
                device.ATAdeviceInfo.sm = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 3, 1)));
            }

            location = Strings.InStr(devString, "SMART:");
            if (location != 0)
            {
                device.ATAdeviceInfo.smart = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 6, 1)));
            }

            location = Strings.InStr(devString, "48BIT:");
            if (location != 0)
            {
                device.ATAdeviceInfo.fortyeightbit = Conversion.Val(Strings.Mid(devString, location + 6, 1)) != 0;
            }

            location = Strings.InStr(devString, "SETMAX:");
            if (location != 0)
            {
                device.ATAdeviceInfo.setmax = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 7, 1)));
            }

            location = Strings.InStr(devString, "APM:");
            if (location != 0)
            {
                device.ATAdeviceInfo.apm = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 4, 1)));
            }

            location = Strings.InStr(devString, "SMARTST:");
            if (location != 0)
            {
                device.ATAdeviceInfo.smartst = Conversion.Val(Strings.Mid(devString, location + 8, 1)) != 0;
            }

            location = Strings.InStr(devString, "SMARTEL:");
            if (location != 0)
            {
                device.ATAdeviceInfo.smartel = Conversion.Val(Strings.Mid(devString, location + 8, 1)) != 0;
            }

            location = Strings.InStr(devString, "GPL:");
            if (location != 0)
            {
                device.ATAdeviceInfo.gpl = Conversion.Val(Strings.Mid(devString, location + 4, 1)) != 0;
            }

            location = Strings.InStr(devString, "SL:");
            if (location != 0)
            {
                device.ATAdeviceInfo.sl = Conversion.Val(Strings.Mid(devString, location + 3, 1)) != 0;
            }

            location = Strings.InStr(devString, "Drive Temp:");
            if (location != 0)
            {
                // Numeric ATA fields read a fixed width after the label: "Drive Temp:" is 11
                // characters, so +12 skips one space and 3 characters are read; POH reads 8
                // characters after one space.
                device.temperature = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 12, 3)));
            }

            location = Strings.InStr(devString, "POH:");
            if (location != 0)
            {
                device.poh = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 5, 8)));
            }

            location = Strings.InStr(devString, "CacheSize:");
            if (location != 0)
            {
                // Two characters right after "CacheSize:" are read; a result of 0, whether written
                // as 0 or not a number, becomes 32: "CacheSize:16" gives 16 and "CacheSize:xx"
                // gives 32.
                int cacheSize = (int)Math.Round(Conversion.Val(Strings.Mid(devString, location + 10, 2)));
                if (cacheSize == 0)
                {
                    cacheSize = 32;
                }
                device.ATAdeviceInfo.cachesize = cacheSize;
            }
        }

        return true;
    }

    /// <summary>
    /// Splits the security word into flags: bit 0 supported, 1 enabled, 2 locked, 3 frozen, 4 count
    /// expired, 5 enhanced erase and 8 master password capability. For 289 (256 + 32 + 1) the
    /// master password, enhanced erase and supported flags are set and the rest cleared.
    /// </summary>
    private void UpdateSecurityStatus(ref PubDeclarations.deviceStruct device, short w128)
    {
        device.ATAdeviceInfo.MasterPasswordCapabilty =       ((w128 >> 8) & 1) != 0; 
        device.ATAdeviceInfo.EnhancedSecurityErase =        (((w128 >> 5) & 1) != 0); 
        device.ATAdeviceInfo.SecurityCountExpired =         (((w128 >> 4) & 1) != 0); 
        device.ATAdeviceInfo.SecurityFrozen =               (((w128 >> 3) & 1) != 0); 
        device.ATAdeviceInfo.SecuirtyLocked =               (((w128 >> 2) & 1) != 0); 
        device.ATAdeviceInfo.SecurityEnabled =              (((w128 >> 1) & 1) != 0); 
        device.ATAdeviceInfo.SecuritySupported =            ((w128 &1)!= 0); 
    }

    /// <summary>
    /// Fills the struct from a device line whose labels are found case-insensitively by
    /// upper-casing the line, while values are cut from the original text. Positions are chained:
    /// Model after Dev, Serial after Model, fw after Serial, STW then MAXLBA after fw, so each
    /// value runs up to the next label. Each "Dev:" in the line overwrites the same struct, so the
    /// last one wins. Returns true for any line containing "Dev:".
    /// </summary>
    private object deviceparse(string devString, string stxInterface, ref PubDeclarations.deviceStruct currentDiscoveredDevice)
    {
        int fdeLocation, dev, preBootLocation, MaxLbaLocation, sedLocation, hLocation;
        int i = 0, j = 0;
        int unitModelLoc = 0;
        int additionalCommandsLocation = 0;
        int intReturnTemp;

        // LinkNumber starts at -1, so a new device has no link and polling skips it until
        // ProcessTest gives it one.
        currentDiscoveredDevice.LinkNumber = -1;

        if ((bool)IsDeviceString(ref devString) == false)
        {
            return false;
        }

        for (dev = Strings.InStr(devString.ToUpper(), "DEV:".ToUpper()); dev != 0; dev = Strings.InStr(dev, devString.ToUpper(), "Dev:".ToUpper()))
        {
            currentDiscoveredDevice.sedSupported = false;
            //Set our device for current work.
            currentDiscoveredDevice.Device = (int)Math.Round(Conversion.Val(Strings.Mid(devString, dev + 4, 3)));
            dev = Strings.InStr(dev, devString.ToUpper(), "Model:".ToUpper());
            intReturnTemp = Strings.InStr(dev, devString.ToUpper(), "Serial:".ToUpper());
            

            hLocation = Strings.InStr(intReturnTemp, devString.ToUpper(), "fw:".ToUpper());

            MaxLbaLocation = Strings.InStr(hLocation, devString.ToUpper(), "STW:", Microsoft.VisualBasic.CompareMethod.Binary);
            MaxLbaLocation = Strings.InStr(MaxLbaLocation, devString.ToUpper(), "MAXLBA:", Microsoft.VisualBasic.CompareMethod.Binary);

            // ssdPercent in the SCSI info stays -1 unless this is an spti line, where it becomes a
            // value from the line or 0.
            currentDiscoveredDevice.SCSIdeviceInfo.ssdPercent = -1;
            if (stxInterface == "spti") {
                int ssd = Strings.InStr(devString.ToUpper(), "SSDPERCENT:", CompareMethod.Binary);

                sedLocation = Strings.InStr(devString.ToUpper(), "SED:");
                if (sedLocation != 0) {
                    string sedString = Strings.Mid(devString, sedLocation + 5, 1);
                    currentDiscoveredDevice.sedSupported = (Conversion.Val(sedString) != 0);
                }
                else {
                    currentDiscoveredDevice.sedSupported = false;
                }

                if (ssd != 0)
                {
                    // The value is 100 minus the number after "SSDPERCENT:" and one space, up to 4
                    // characters: "SSDPERCENT: 7" gives 93; without the label it is 0.
                    currentDiscoveredDevice.SCSIdeviceInfo.ssdPercent = (int)Math.Round(100 - Conversion.Val(Strings.Mid(devString, ssd + 12, 4)));
                }
                else
                {
                    currentDiscoveredDevice.SCSIdeviceInfo.ssdPercent = 0;
                }
            }
            if (stxInterface == "apti") {
                // If NAND, include percentage of lifetime used.
                int ssd = Strings.InStr(devString.ToUpper(), "SSDPERCENT:", CompareMethod.Binary);
                if (ssd != 0) {
                    currentDiscoveredDevice.ATAdeviceInfo.ssdPercent = (int)Math.Round(100 - Conversion.Val(Strings.Mid(devString, ssd + 12, 4)));
                    }
                else {
                    currentDiscoveredDevice.ATAdeviceInfo.ssdPercent = 0;
                }

                // Security and firmware attributes
                int locFdeSupported, driveTrustSup, driveTrustSEn, w128;
                int servoLoc, safeLoc, platformLoc;
                // ATA lines carry security and firmware attributes; most flags are the single
                // character after their label and one space, read with Val, and an absent label
                // leaves the field unchanged except for sedSupported, which is set false.
                locFdeSupported = Strings.InStr(devString.ToUpper(), "FDESUPPORTED:");
                sedLocation = Strings.InStr(devString.ToUpper(), "SED:");
                preBootLocation = Strings.InStr(devString.ToUpper(), "PREBOOT:");
                driveTrustSup = Strings.InStr(devString.ToUpper(), "DRIVETRUSTSUPPORTED:");
                driveTrustSEn = Strings.InStr(devString.ToUpper(), "DRIVETRUSTENABLE:");
                w128 = Strings.InStr(devString.ToUpper(), "W128:");
                int fullFWLoc = Strings.InStr(devString.ToUpper(), "FULLFW:");
                servoLoc = Strings.InStr(devString.ToUpper(), "SERVOFW:");
                int segmentedDL = Strings.InStr(devString.ToUpper(), "SDLSUPPORTED:");
                platformLoc = Strings.InStr(devString.ToUpper(), "PLATFORM:");
                safeLoc = Strings.InStr(devString.ToUpper(), "SAFE:");
                additionalCommandsLocation = Strings.InStr(devString.ToUpper(), "DSTTIMEOUT:");

                if (locFdeSupported != 0) {
                    currentDiscoveredDevice.fdeSupported = Conversion.Val(Strings.Mid(devString, locFdeSupported + 14, 1)) != 0;
                }
                if (preBootLocation != 0) {
                    currentDiscoveredDevice.preBoot = (Conversion.Val(Strings.Mid(devString, preBootLocation + 9, 1)) != 0);
                    }
                if (sedLocation != 0) {
                    currentDiscoveredDevice.sedSupported = Conversion.Val(Strings.Mid(devString, sedLocation + 5, 1)) != 0;
                } else {
                    currentDiscoveredDevice.sedSupported = false;
                }
                if (driveTrustSEn != 0) {
                    currentDiscoveredDevice.driveTrustEnabled = (Conversion.Val(Strings.Mid(devString, driveTrustSEn + 19, 1)) != 0);
                }
                if (driveTrustSup != 0) {
                    currentDiscoveredDevice.driveTrustSupported = (Conversion.Val(Strings.Mid(devString, driveTrustSup + 21, 1)) != 0);
                }
                if (fullFWLoc != 0) {
                    // The full firmware version runs from after "FULLFW:" and a space up to the
                    // "SERVOFW:" label; the servo version is the 4 characters after that label and
                    // a space.
                    currentDiscoveredDevice.ATAdeviceInfo.fullFWVersion = Strings.Mid(devString, fullFWLoc + 8, servoLoc - (fullFWLoc + 8));
                }
                if (servoLoc != 0) {
                    currentDiscoveredDevice.ATAdeviceInfo.servoFW = Strings.Mid(devString, servoLoc + 9, 4);
                }
                if (segmentedDL != 0) {
                    currentDiscoveredDevice.ATAdeviceInfo.segmentedDLSupported = (Conversion.Val(Strings.Mid(devString, segmentedDL + 14, 1)) != 0);
                }
                if (platformLoc != 0) {
                    currentDiscoveredDevice.isPlatform = (Conversion.Val(Strings.Mid(devString, platformLoc + 10, 1)) != 0);
                }
                if (safeLoc != 0) {
                    currentDiscoveredDevice.ATAdeviceInfo.safe = Conversion.Val(Strings.LTrim(Strings.Mid(devString, safeLoc + 6, 1))) != 0;
                }
                
                short temporaryAs32BitValue = 0;
                if (w128 != 0) {
                    // Up to 3 digits after "W128:" and a space are read as a decimal number; with
                    // no label the value stays 0 and every security flag is cleared.
                    temporaryAs32BitValue = (short)Math.Round(Conversion.Val(Strings.Mid(devString, w128 + 6, 3)));
                } 
                currentDiscoveredDevice.ATAdeviceInfo.SecurityStatus = temporaryAs32BitValue;

                UpdateSecurityStatus(ref currentDiscoveredDevice, temporaryAs32BitValue);
            }


            if (stxInterface == "usb") {
                // USB positions chain on from MAXLBA: BRIDGE is searched after it and INTERFACE
                // after BRIDGE; i and j are reused below for MaxLba, bridge and SubInterface.
                i = Strings.InStr(MaxLbaLocation, devString.ToUpper(), "BRIDGE:", CompareMethod.Binary);
                j = Strings.InStr(i, devString.ToUpper(), "INTERFACE:", CompareMethod.Binary);
                int unitSerialLoc = Strings.InStr(devString.ToUpper(), "UNITSERIAL:", CompareMethod.Binary);
                unitModelLoc = Strings.InStr(devString.ToUpper(), "INQMODEL:", CompareMethod.Binary);
                int unitFwLoc = Strings.InStr(devString.ToUpper(), "UNITFW:", CompareMethod.Binary);
                fdeLocation = Strings.InStr(devString.ToUpper(), "FDESUPPORTED:", CompareMethod.Binary);
                sedLocation = Strings.InStr(devString.ToUpper(), "SED:", CompareMethod.Binary);
                preBootLocation = Strings.InStr(devString.ToUpper(), "PREBOOT:", CompareMethod.Binary);
                int driveTrustSupportedLocation = Strings.InStr(devString.ToUpper(), "DRIVETRUSTSUPPORTED:", CompareMethod.Binary);
                int driveTrustEnabledLocation = Strings.InStr(devString.ToUpper(), "DRIVETRUSTENABLE:", CompareMethod.Binary);

                if (sedLocation != 0) {
                    currentDiscoveredDevice.sedSupported = Conversion.Val(Strings.Mid(devString, sedLocation + 5, 1)) != 0;
                }
                else {
                    currentDiscoveredDevice.sedSupported = false;
                }

                if (unitModelLoc != 0) {
                    // Unit fields are cut between labels in the order UNITSERIAL, INQMODEL,
                    // UNITFW, with spaces trimmed; the unit firmware is the 4 characters after
                    // "UNITFW:" and a space.
                    currentDiscoveredDevice.SCSIdeviceInfo.unitModel = Strings.Mid(devString, unitModelLoc + 10, unitFwLoc - (unitModelLoc + 10)).Trim(' ');
                }
                if (unitSerialLoc != 0) {
                    currentDiscoveredDevice.SCSIdeviceInfo.unitSerial = Strings.Mid(devString, unitSerialLoc + 11, unitModelLoc - (unitSerialLoc + 11)).Trim(' ');
                }
                if (unitFwLoc != 0) {
                    currentDiscoveredDevice.SCSIdeviceInfo.unitFW = Strings.Mid(devString, unitFwLoc + 8, 4);
                }
                if (fdeLocation != 0) {
                    currentDiscoveredDevice.fdeSupported = Conversion.Val(Strings.Mid(devString, fdeLocation + 14, 1)) != 0;
                }
                if (preBootLocation != 0) {
                    currentDiscoveredDevice.preBoot = (Conversion.Val(Strings.Mid(devString, preBootLocation + 9, 1)) != 0);
                }
                if (driveTrustEnabledLocation != 0) {
                    currentDiscoveredDevice.driveTrustEnabled = (Conversion.Val(Strings.Mid(devString, driveTrustEnabledLocation + 19, 1)) != 0);
                }
                if (driveTrustSupportedLocation != 0) {
                    currentDiscoveredDevice.driveTrustSupported = (Conversion.Val(Strings.Mid(devString, driveTrustSupportedLocation + 22, 1)) != 0);
                }
            }

            if (Device_General.IsMaxtor(devString)) {
                int maxtorLocation = Strings.InStr(dev, devString.ToUpper(), "Maxtor".ToUpper());

                // The vendor-name match can replace "Model:" as the model's start only on USB
                // lines, where unitModelLoc is set, and only when the name appears before
                // "INQMODEL:". Otherwise the model runs from after "Model:" to "Serial:".
                if (maxtorLocation < unitModelLoc) {
                    if (maxtorLocation != 0) {
                        currentDiscoveredDevice.Model = Strings.Mid(devString, maxtorLocation, intReturnTemp - maxtorLocation).Trim(' ');
                    }
                    currentDiscoveredDevice.Model = currentDiscoveredDevice.Model.TrimEnd(' ');
                }
                else {
                    if (dev != 0) {
                        currentDiscoveredDevice.Model = Strings.Mid(devString, dev + 6, intReturnTemp - (dev + 6)).TrimStart(' ');
                    }
                    currentDiscoveredDevice.Model = currentDiscoveredDevice.Model.TrimEnd(' ');
                }
            }
            else {
                if (dev != 0) {
                    currentDiscoveredDevice.Model = Strings.Mid(devString, dev + 6, intReturnTemp - (dev + 6)).TrimStart(' ');
                }
                currentDiscoveredDevice.Model = currentDiscoveredDevice.Model.TrimEnd(' ');
            }

            if (stxInterface == "usb") {
                if (!string.IsNullOrEmpty(currentDiscoveredDevice.SCSIdeviceInfo.unitModel)) {
                    // For USB, the enclosure's inquiry model decides IsDalvetia when present;
                    // otherwise the drive model is used.
                    currentDiscoveredDevice.IsDalvetia = Device_General.IsDalvetia(currentDiscoveredDevice.SCSIdeviceInfo.unitModel);
                }
                else {
                    currentDiscoveredDevice.IsDalvetia = Device_General.IsDalvetia(currentDiscoveredDevice.Model);
                }
            }
            else {
                currentDiscoveredDevice.IsDalvetia = Device_General.IsDalvetia(currentDiscoveredDevice.Model);
            }

            currentDiscoveredDevice.IsSamsung = Device_General.IsSamsung(currentDiscoveredDevice.Model);

            if (currentDiscoveredDevice.IsSamsung) {
                // When the vendor check above matches, its vendor name is removed in upper and
                // title case and leading spaces trimmed, so the checks that follow see the bare
                // model.
                currentDiscoveredDevice.Model = Strings.Replace(currentDiscoveredDevice.Model, "SAMSUNG", "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                currentDiscoveredDevice.Model = Strings.Replace(currentDiscoveredDevice.Model, "Samsung", "", 1, -1, Microsoft.VisualBasic.CompareMethod.Binary);
                currentDiscoveredDevice.Model = Strings.LTrim(currentDiscoveredDevice.Model);
            }

            currentDiscoveredDevice.IsMaxtor = Device_General.IsMaxtor(currentDiscoveredDevice.Model);
            
            string tempString = "";
            if (stxInterface == "spti") {
                if (intReturnTemp != 0) {
                    // spti serials are cut to their first 8 characters: "ABCD1234XY" is stored as
                    // "ABCD1234".
                    tempString = Strings.Mid(devString, intReturnTemp + 7, hLocation - (intReturnTemp + 7)).Trim(' ');
                }
                if (tempString.Length > 8) {
                    currentDiscoveredDevice.Serial = tempString.Remove(8, tempString.Length - 8);
                }
                else {
                    currentDiscoveredDevice.Serial = tempString;
                }
            }
            else {
                if (intReturnTemp != 0) {
                    currentDiscoveredDevice.Serial = Strings.Mid(devString, intReturnTemp + 7, (int)(hLocation - (intReturnTemp + 7))).Trim(' ');
                }
            }

            if (currentDiscoveredDevice.Serial.Length == 0) {
                // An empty serial becomes "--------" so it still has a value to compare and log
                // under.
                currentDiscoveredDevice.Serial = "--------";
            }

            if (hLocation != 0) {
                // Firmware text runs from right after "fw:" to the MAXLBA label, trimmed.
                currentDiscoveredDevice.FWRev = Strings.Mid(devString, hLocation + 3, MaxLbaLocation - (hLocation + 3)).Trim();
            }

            currentDiscoveredDevice.STXInterface = stxInterface;

            if (stxInterface == "usb") {
                if (MaxLbaLocation != 0) {
                    // USB MaxLba runs from after "MAXLBA:" and a space up to BRIDGE; other
                    // interfaces read 10 characters. Val reads the leading number either way.
                    currentDiscoveredDevice.MaxLba = (long)Math.Round(Conversion.Val(Strings.Mid(devString, MaxLbaLocation + 8, i - (MaxLbaLocation + 8))));
                }
            }
            else {
                if (MaxLbaLocation != 0) {
                    currentDiscoveredDevice.MaxLba = (long)Math.Round(Conversion.Val(Strings.Mid(devString, MaxLbaLocation + 8, 10)));

                }
            }

            // "DSTTIMEOUT:" is looked up only on apti lines; for other lines DSTTimeout keeps its
            // existing value.
            if (additionalCommandsLocation != 0) {
                currentDiscoveredDevice.DSTTimeout = (int)Math.Round(Conversion.Val(Strings.Mid(devString, additionalCommandsLocation + 12, 10)));
            }
            // The long generic times scale the DST timeout: 100 gives LongGenericTimeout 150 and
            // LongGenericEstimateTime 120.
            currentDiscoveredDevice.LongGenericTimeout = (int)Math.Round(currentDiscoveredDevice.DSTTimeout * 1.5);
            currentDiscoveredDevice.LongGenericEstimateTime = (int)Math.Round(currentDiscoveredDevice.DSTTimeout * 1.2);

            if (stxInterface == "usb") {
                if (i != 0) {
                    // The bridge name runs from after "BRIDGE:" and a space to one character
                    // before "INTERFACE:": "BRIDGE: abc INTERFACE:" gives "abc". SubInterface is
                    // the 4 characters after "INTERFACE:" and a space.
                    currentDiscoveredDevice.bridge = Strings.Mid(devString, i + 8, (j - (i + 8)) - 1);
                }
                if (j != 0) {
                    currentDiscoveredDevice.SubInterface = Strings.Mid(devString, j + 11, 4);
                }
            }

            // RealInterface starts from the bus (spti as SAS, apti as SATA or PATA); each model
            // check below may override it, the last match winning in the order SATA, SCSI, FC,
            // SAS. deviceInfoParse reads fields only for these names.
            if (stxInterface == "spti") {
                currentDiscoveredDevice.RealInterface = "SAS";
            }

            if (stxInterface == "apti") {
                currentDiscoveredDevice.RealInterface = "SATA";
                if (Device_General.IsPATA(currentDiscoveredDevice.Model)) {
                    currentDiscoveredDevice.RealInterface = "PATA";
                }
            }

            if (Device_General.IsSATA(currentDiscoveredDevice.Model)) {
                currentDiscoveredDevice.RealInterface = "SATA";
            }

            if (Device_General.IsSCSI(currentDiscoveredDevice.Model)) {
                currentDiscoveredDevice.RealInterface = "SCSI";
            }

            if (Device_General.IsFiberChannel(currentDiscoveredDevice.Model)) {
                currentDiscoveredDevice.RealInterface = "FC";
            }
        
            if (Device_General.IsSAS(currentDiscoveredDevice.Model)) {
                currentDiscoveredDevice.RealInterface = "SAS";
            }

            currentDiscoveredDevice.Idle = true;

            // The boot drive is found by comparing Serial, after the trimming or truncation above,
            // with the WMI boot drive serial.
            if (currentDiscoveredDevice.Serial == wmi_functions.GetBootDriveSerialNumber()) {
                currentDiscoveredDevice.BootDrive = true;
            }
            else {
                currentDiscoveredDevice.BootDrive = false;
            }

            // driveInfo starts empty; ProcessSingleDevice and Inquiry replies append to it.
            currentDiscoveredDevice.driveInfo = "";
        }
        
        return true;
    }

    /// <summary>
    /// Reads discovery replies until a line equals exactly "[%]100". A "Dev:" line goes to
    /// ProcessSingleDevice, which reads ahead; if the line it returns is another "Dev:" line, that
    /// line is handled next without a new read. An abort line ends the loop as if the terminator
    /// had arrived.
    /// </summary>
    private void WaitForAndParseDeviceDiscovery(string interfaceString, string interfaceDebugString, int linkNumber)
    {
        string delim = "\r\n", GetNext_Line = "", ls = delim;
        string matchString = "[%]100";

        GetNext_Line = GetNextLineFromStxCon(PubDeclarations.myLinks, linkNumber, delim, matchString);

        while (GetNext_Line != matchString)
        {
            ls = delim;
            
            UtilityFunctions.DebugPrint(ref interfaceDebugString, ref GetNext_Line);

            if ((bool)IsDeviceString(ref GetNext_Line))
            {
                ls = ProcessSingleDevice(GetNext_Line, interfaceString, interfaceDebugString, linkNumber);
            }

            if ((bool)IsDeviceString(ref ls))
            {
                GetNext_Line = ls;
                ls = delim;
            }
            else
            {
                GetNext_Line = GetNextLineFromStxCon(PubDeclarations.myLinks, linkNumber, delim, matchString);
            }

            if (UtilityFunctions.didTestAbort(GetNext_Line))
            {
                UtilityFunctions.DebugPrint(ref interfaceDebugString, ref GetNext_Line);
                GetNext_Line = matchString;
            }
        }

        UtilityFunctions.DebugPrint(ref interfaceDebugString, ref GetNext_Line);
    }

    /// <summary>
    /// Loads the bus script, sends its discovery command and parses the replies on the shared
    /// discovery link; the interface string ("spti", "apti" or "usb") becomes STXInterface on each
    /// device found.
    /// </summary>
    private void DeviceDiscoveryGeneric(ref string labelString, ref string interfaceString,
        ref string discoveryString, ref string debugPrintHeader, int linkNumber)
    {
        UtilityFunctions.LoadScriptFileToStxCon(linkNumber, interfaceString);
        StxLinkCommunication.Link_Write_With_Execute(linkNumber, ref discoveryString);
        WaitForAndParseDeviceDiscovery(interfaceString, debugPrintHeader, linkNumber);
    }
    
    private void DeviceDiscoveryATA(int linkNumber)
    {
        string ATALabel = "ATA:  ";
        string ATA = "apti";
        string ATADiscoveryPayload = "ATADeviceDiscovery();";
        string ATADiscoveryHeader = "ATA_DISCOVERY:";
        DeviceDiscoveryGeneric(ref ATALabel, ref ATA, ref ATADiscoveryPayload, ref ATADiscoveryHeader, linkNumber);
    }

    private void DeviceDiscoverySCSI(int linkNumber)
    {
        string SCSILabel = "SCSI:  ";
        string SCSI = "spti";
        string SCSIDiscoveryPayload = "SCSIDeviceDiscovery();";
        string SCSIDiscoveryHeader = "SCSI_DISCOVERY:";
        DeviceDiscoveryGeneric(ref SCSILabel, ref SCSI, ref SCSIDiscoveryPayload, ref SCSIDiscoveryHeader, linkNumber);
    }

    private void DeviceDiscoveryUSB(int linkNumber)
    {
        string USBLabel = "USB:  ";
        string USB = "usb";
        string USBDiscoveryPayload = "USBDeviceDiscovery();";
        string USBDiscoveryHeader = "USB_DISCOVERY:";
        DeviceDiscoveryGeneric(ref USBLabel, ref USB, ref USBDiscoveryPayload, ref USBDiscoveryHeader, linkNumber);
    }

    /// <summary>
    /// Decrypts one script file into the given list: the key and the IV both come from the same
    /// passphrase through CreateKey and CreateIV, and DecryptData fills the list passed by ref.
    /// </summary>
    private void LoadEncryptedFile(string strInputfile, ref System.Collections.ArrayList decryptedFile)
    {
        byte[] myKey, encryptedData;
        string passPhrase = "<PASSPHRASE>";

        myKey = UtilityFunctions.CreateKey(passPhrase); // Key for the decryption
		encryptedData = UtilityFunctions.CreateIV(passPhrase); // IV Key for the decryption
        UtilityFunctions.DecryptData(strInputfile, myKey, encryptedData, ref decryptedFile);
    }
}
}
