/*
 * Classifies drive model strings by brand and interface with substring tests, sends abort commands
 * to drives running a DST test over ATA, USB and SCSI links, and appends identify or inquiry
 * fields of a device to a text log. The three Abort methods share one pattern: scan
 * PubDeclarations.myDevices from index 1 to deviceCount, take one link from myLinks for the first
 * device on the matching interface, write a command script to each busy matching device over that
 * link, then hand the link to FreeSharedLink. The two log writers first call
 * UtilityFunctions.LogToFile with an empty message when the file does not exist, then append one
 * line per field.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;
using Microsoft.VisualBasic.CompilerServices;
namespace DrasaRio
{
    /// <summary>
    /// Holds no state of its own; every Abort method reads and changes the shared device table and
    /// link pool in PubDeclarations, and the classifiers depend only on their argument.
    /// </summary>
    static class Device_General
    {
        /// <summary>
        /// Returns true when the upper-cased model contains any listed token; a null model throws
        /// NullReferenceException on ToUpper. The WDC test only undoes the ST test inside that
        /// block, so a model holding both ST and WDC gives false unless a later token also matches,
        /// which sets temp back to true.
        /// </summary>
        public static bool IsDalvetia(string model)
        {
            bool temp = false;
            if (model.ToUpper().Contains("ST"))
            {
                temp = true;
                if (model.ToUpper().Contains("WDC"))
                {
                    temp = false;
                }
            }
            if (model.ToUpper().Contains("DALVETIA"))
            {
                temp = true;
            }
            if (model.ToUpper().Contains("SAMSUNG"))
            {
                temp = true;
            }
            if (model.ToUpper().Contains("MAXTOR"))
            {
                temp = true;
            }
            if (model.ToUpper().Contains("ATLAS"))
            {
                temp = true;
            }
            if (model.ToUpper().Contains("FREEAGENT"))
            {
                temp = true;
            }
            if (model.ToUpper().Contains("BLACKARMOR"))
            {
                temp = true;
            }
            if (model.ToUpper().Contains("ONETOUCH"))
            {
                temp = true;
            }
            return temp;
        }
        /// <summary>
        /// Case-insensitive substring test; the result is the same as returning the Contains call
        /// directly.
        /// </summary>
        public static bool IsMaxtor(string text)
        {
            bool temp = false;
            if (text.ToUpper().Contains("MAXTOR"))
            {
                temp = true;
            }
            return temp;
        }
        /// <summary>
        /// Same shape as IsMaxtor with a different token.
        /// </summary>
        public static bool IsSamsung(string text)
        {
            bool temp = false;
            if (text.ToUpper().Contains("SAMSUNG"))
            {
                temp = true;
            }
            return temp;
        }
        /// <summary>
        /// The first token is checked before all others and returns at once, so a model containing
        /// it is never SATA whatever else it holds; IsSCSI counts that same token as SCSI. The
        /// remaining tests only ever raise the flag, so any one match is enough.
        /// </summary>
        public static bool IsSATA(string model)
        {
            bool sataInterface = false;
            if (model.ToUpper().Contains("ATLAS"))
            {
                return false;
            }
            // SAS is excluded from the AS test: "ST3500AS" contains AS and no SAS, giving true,
            // while "ST300SAS" contains both and gets nothing from this test.
            if (model.ToUpper().Contains("AS") && !model.ToUpper().Contains("SAS"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("CS"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("NS"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("OS"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("SCE"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("SV"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("TS"))
            {
                sataInterface = true;
            }
            if (model.ToUpper().Contains("XS"))
            {
                sataInterface = true;
            }
            // These two tests skip ToUpper, so they match only the exact casing shown, unlike
            // every test above.
            if (model.Contains("FreeAgent"))
            {
                sataInterface = true;
            }
            if (model.Contains("Intel Raid"))
            {
                sataInterface = true;
            }
            return sataInterface;
        }

        /// <summary>
        /// True when any of three tokens appears; no test clears the flag once set.
        /// </summary>
        public static bool IsSCSI(string model)
        {
            bool scsiInterface = false;
            if (model.ToUpper().Contains("LC"))
            {
                scsiInterface = true;
            }
            if (model.ToUpper().Contains("LW"))
            {
                scsiInterface = true;
            }
            if (model.ToUpper().Contains("ATLAS"))
            {
                scsiInterface = true;
            }
            return scsiInterface;
        }

        /// <summary>
        /// Any SS substring counts, case-insensitively. The classifiers don't exclude one another,
        /// so a model can satisfy IsSAS and IsSATA at once through different tokens.
        /// </summary>
        public static bool IsSAS(string model)
        {
            bool sasInterface = false;
            if (model.ToUpper().Contains("SS"))
            {
                sasInterface = true;
            }
            return sasInterface;
        }

        /// <summary>
        /// True for either of two case-insensitive tokens; like the others, it throws on a null
        /// model.
        /// </summary>
        public static bool IsFiberChannel(string model)
        {
            bool FCInterface = false;
            if (model.ToUpper().Contains("FC"))
            {
                FCInterface = true;
            }
            if (model.ToUpper().Contains("FV"))
            {
                FCInterface = true;
            }
            return FCInterface;
        }

        /// <summary>
        /// PATA is the fallback: true only when none of the four other classifiers matches. The
        /// non-short-circuit &amp; evaluates all four calls even after one returns true, which only
        /// repeats the string scans.
        /// </summary>
        public static bool IsPATA(string model)
        {
            bool pataInterface = false;
            if (!IsSATA(model) & !IsSCSI(model) & !IsFiberChannel(model) & !IsSAS(model))
            {
                pataInterface = true;
            }
            return pataInterface;
        }
        public static void AbortATADST()
        {
            // Starts at -1, the same value FreeSharedLink writes into devices that held the link,
            // and keeps it when no apti device is running a DST test.
            int link = -1;
            bool send_response = false;
            string cmd = null;
            int i;
            // First pass takes a link for any matching device, idle or not; the second pass adds
            // the Idle test, so it only ever acts on a subset of what this pass could match.
            for (i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (PubDeclarations.myDevices[i].STXInterface == "apti" && PubDeclarations.myDevices[i].CurrentTest != null && PubDeclarations.myDevices[i].CurrentTest.Contains("DST"))
                {
                    // The link id comes back through a VB conversion, so a value that can't be
                    // read as an integer throws InvalidCastException.
                    link = Conversions.ToInteger(PubDeclarations.myLinks.GetAvailableLink());

                    // Command line for the console launched on this link; cmd is reused below for
                    // each script line.
                    cmd = PubDeclarations.stxEngDirectory + @"\stxcon.exe -i -legacyconsole /v 2 /s 512";
                    object SpawnCLRClassRef = null;
                    PubDeclarations.myLinks.GetRealSpawnCLRRef(link, ref SpawnCLRClassRef);
                    object[] objs = new object[] { cmd, PubDeclarations.stxEngDirectory };
                    bool[] copyBack = new bool[] { true, true };
                    // Late-bound call to Launch on the link's spawn object, with cmd and
                    // stxEngDirectory as arguments; entries of copyBack that are true after the
                    // call mark arguments to copy back, which the lines below store into cmd and
                    // the shared stxEngDirectory.
                    object launchResult = NewLateBinding.LateGet(SpawnCLRClassRef, null, "Launch", objs, null, null, copyBack);
                    if (copyBack[0])
                    {
                        cmd = Conversions.ToString(objs[0]);
                    }
                    if (copyBack[1])
                    {
                        PubDeclarations.stxEngDirectory = Conversions.ToString(objs[1]);
                    }
                    send_response = Conversions.ToBoolean(launchResult);
                    // Leaves after the first match, so only one console is launched and one link
                    // taken however many devices match.
                    break;
                }
            }
            for (i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                // Every busy apti device with a DST test gets its script on the same link, one
                // device after another.
                if (PubDeclarations.myDevices[i].STXInterface == "apti" && !PubDeclarations.myDevices[i].Idle && PubDeclarations.myDevices[i].CurrentTest != null && PubDeclarations.myDevices[i].CurrentTest.Contains("DST"))
                {
                    // Five writes per device: clear, select the interface, rescan, set d to the
                    // device's number, then the abort call; only the last uses
                    // Link_Write_With_Execute.
                    cmd = "#clearall;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "use apti;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "rescan(false, false);\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "d=" + PubDeclarations.myDevices[i].Device + ";\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "cmd28(212, 0, 127, 79, 194, 224, 176);\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write_With_Execute(link, ref cmd));
                }
            }
            // Runs after all devices are handled, resetting devices that still point at the link
            // before releasing it.
            FreeSharedLink(ref link);
        }
        /// <summary>
        /// Same two-pass shape as AbortATADST for the usb interface, but the script selects spti,
        /// scans USB, selects the drive by device number and sends the abort as an ATANonData call.
        /// </summary>
        public static void AbortUSBDST()
        {
            int link = -1;
            bool send_response = false;
            string cmd = null;
            int i;
            for (i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (PubDeclarations.myDevices[i].STXInterface == "usb" && PubDeclarations.myDevices[i].CurrentTest != null && PubDeclarations.myDevices[i].CurrentTest.Contains("DST"))
                {
                    link = Conversions.ToInteger(PubDeclarations.myLinks.GetAvailableLink());

                    cmd = PubDeclarations.stxEngDirectory + @"\stxcon.exe -i -legacyconsole /v 2 /s 512";
                    object SpawnCLRClassRef = null;
                    PubDeclarations.myLinks.GetRealSpawnCLRRef(link, ref SpawnCLRClassRef);
                    object[] objs = new object[] { cmd, PubDeclarations.stxEngDirectory };
                    bool[] copyBack = new bool[] { true, true };
                    object launchResult = NewLateBinding.LateGet(SpawnCLRClassRef, null, "Launch", objs, null, null, copyBack);
                    if (copyBack[0])
                    {
                        cmd = Conversions.ToString(objs[0]);
                    }
                    if (copyBack[1])
                    {
                        PubDeclarations.stxEngDirectory = Conversions.ToString(objs[1]);
                    }
                    send_response = Conversions.ToBoolean(launchResult);
                    break;
                }
            }
            for (i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (PubDeclarations.myDevices[i].STXInterface == "usb" && !PubDeclarations.myDevices[i].Idle && PubDeclarations.myDevices[i].CurrentTest != null && PubDeclarations.myDevices[i].CurrentTest.Contains("DST"))
                {
                    cmd = "#clearall;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "use spti;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    // This line and the SelectUSBDrive line are written without the CR LF that the
                    // other script lines carry.
                    cmd = "ScanUSB();";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "SelectUSBDrive(" + PubDeclarations.myDevices[i].Device + ");";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "ATANonData(0xb0,0,0xc2,0x4f,127,0,0xd4);\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write_With_Execute(link, ref cmd));
                }
            }
            FreeSharedLink(ref link);
        }
        /// <summary>
        /// For spti devices. Unlike the ATA and USB variants, no console is launched on the taken
        /// link, and after #clearall one reply line is read and handed to DebugPrint before the
        /// rest of the script is sent.
        /// </summary>
        public static void AbortSCSIDST()
        {
            int link = -1;
            bool send_response = false;
            string cmd = null;
            string res = null;
            int i;
            for (i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (PubDeclarations.myDevices[i].STXInterface == "spti" && PubDeclarations.myDevices[i].CurrentTest != null && PubDeclarations.myDevices[i].CurrentTest.Contains("DST"))
                {
                    // The link id goes through the same integer conversion as in AbortATADST, and
                    // a failure to convert throws there too.
                    link = Conversions.ToInteger(PubDeclarations.myLinks.GetAvailableLink());
                    break;
                }
            }
            // Acts only on non-idle matching devices, each in turn over the single link taken
            // above.
            for (i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (PubDeclarations.myDevices[i].STXInterface == "spti" && !PubDeclarations.myDevices[i].Idle && PubDeclarations.myDevices[i].CurrentTest != null && PubDeclarations.myDevices[i].CurrentTest.Contains("DST"))
                {
                    cmd = "#clearall;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    string lineEnd = "\r\n";
                    string lineSeparator = "\r\n";
                    // CR LF is used as both line end and separator; both are passed by ref, hence
                    // the locals.
                    res = Conversions.ToString(PubDeclarations.myLinks.Get_Next_Line(link, ref lineEnd, ref lineSeparator));
                    // Tag under which DebugPrint records the reply; it is passed by ref along with
                    // res.
                    string temp = "AbortSCSIDST:AssassinPipe";
                    UtilityFunctions.DebugPrint(ref temp, ref res);
                    cmd = "use spti;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    cmd = "rescan(false, false);\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    // Thread.Sleep blocks the calling thread: one second here and 3.5 seconds
                    // after the cdb line, so every busy device adds at least 4.5 seconds, and
                    // three devices hold the caller for at least 13.5 seconds.
                    System.Threading.Thread.Sleep(1000);
                    cmd = "d=" + PubDeclarations.myDevices[i].Device + ";\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    // Fills a six-byte command block; its length matches the 6 passed to send
                    // below, which also names rbuf with 32 and 15 and the device d set above.
                    cmd = "cdb[0]=0x1d; cdb[1]=0x80; cdb[2]=0x00; cdb[3]=0x00; cdb[4]=0x00; cdb[5]=0x00;\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write(link, ref cmd));
                    System.Threading.Thread.Sleep(3500);
                    cmd = "send(cdb, 6, XFER_DATA_IN, rbuf, 32, 15, d);\r\n";
                    send_response = Conversions.ToBoolean(StxLinkCommunication.Link_Write_With_Execute(link, ref cmd));
                }
            }
            FreeSharedLink(ref link);
        }
        /// <summary>
        /// Clears the link number of every device still pointing at the shared link, then frees it.
        /// </summary>
        private static void FreeSharedLink(ref int link)
        {
            // Every device whose LinkNumber equals link is set to -1, and the comparison runs
            // before FreeLink receives link by ref.
            for (int i = 1; i <= PubDeclarations.deviceCount; i++)
            {
                if (PubDeclarations.myDevices[i].LinkNumber == link)
                {
                    PubDeclarations.myDevices[i].LinkNumber = -1;
                }
            }
            PubDeclarations.myLinks.FreeLink(ref link);
        }
        /// <summary>
        /// Appends ATA identify results as "Name: value" lines in a fixed order. The smart, pm, sm,
        /// setmax and apm fields map 0 to not supported, 1 to supported not enabled and any other
        /// value to supported and enabled, so 7 reads as enabled.
        /// </summary>
        public static void WriteIdentifyToLog(string filename, PubDeclarations.deviceStruct device)
        {

            bool fileExists = My.MyProject.Computer.FileSystem.FileExists(filename);
            string line;
            if (!fileExists)
            {
                // Runs only when the file is new, with an empty message; the lines below append
                // after whatever LogToFile writes.
                UtilityFunctions.LogToFile(filename, "", device);
            }

            if (device.ATAdeviceInfo.smart == 0)
            {
                line = "Smart: Not Supported\r\n";
            }
            else if (device.ATAdeviceInfo.smart == 1)
            {
                line = "Smart: Supported not enabled\r\n";
            }
            else
            {
                line = "Smart: Supported and enabled\r\n";
            }
            // WriteAllText with append true opens, appends to and closes the file on each call,
            // creating it if absent, so each field costs one file open.
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            if (device.ATAdeviceInfo.fortyeightbit)
            {
                line = "48-bit Address feature set supported: True\r\n";
            }
            else
            {
                line = "48-bit Address feature set supported: False\r\n";
            }
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            line = "Max LBA: " + device.MaxLba.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            // Unlike the other three-state fields, hpa maps 2 explicitly rather than through an
            // else.
            if (device.ATAdeviceInfo.hpa == 0)
            {
                line = "Host Protected Area features: Not Supported\r\n";
            }
            else if (device.ATAdeviceInfo.hpa == 1)
            {
                line = "Host Protected Area features: Supported not enabled\r\n";
            }
            else if (device.ATAdeviceInfo.hpa == 2)
            {
                line = "Host Protected Area features: Supported and enabled\r\n";
            }
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            if (device.ATAdeviceInfo.pm == 0)
            {
                line = "Mandatory Power Management: Not supported\r\n";
            }
            else if (device.ATAdeviceInfo.pm == 1)
            {
                line = "Mandatory Power Management: Supported Not enabled\r\n";
            }
            else
            {
                line = "Mandatory Power Management: Supported and enabled\r\n";
            }
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            if (device.ATAdeviceInfo.sm == 0)
            {
                line = "Security Mode: Not Supported\r\n";
            }
            else if (device.ATAdeviceInfo.sm == 1)
            {
                line = "Security Mode: Supported not enabled\r\n";
            }
            else
            {
                line = "Security Mode: Supported and enabled\r\n";
            }
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            if (device.ATAdeviceInfo.setmax == 0)
            {
                line = "SET MAX security extension: Not Supported\r\n";
            }
            else if (device.ATAdeviceInfo.setmax == 1)
            {
                line = "SET MAX security extension: Supported not enabled\r\n";
            }
            else
            {
                line = "SET MAX security extension: Supported and enabled\r\n";
            }
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            if (device.ATAdeviceInfo.apm == 0)
            {
                line = "Advanced Power Managment: Not Supported\r\n";
            }
            else if (device.ATAdeviceInfo.apm == 1)
            {
                line = "Advanced Power Managment: Supported not enabled\r\n";
            }
            else
            {
                line = "Advanced Power Managment: Supported and enabled\r\n";
            }
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            // dm, smartst and smartel are written through their own ToString, with no mapping to
            // words.
            line = "Download Firmware: " + device.ATAdeviceInfo.dm.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            line = "SMART self-test supported: " + device.ATAdeviceInfo.smartst.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            line = "SMART error logging supported: " + device.ATAdeviceInfo.smartel.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            // Celsius to Fahrenheit, rounded: 40 gives 1.8*40+32 = 104. The checked cast throws
            // OverflowException if the result falls outside the int range.
            int fartemp = checked((int)Math.Round((1.8d * device.temperature) + 32d));
            line = "Drive Temperature(C/F): " + Conversions.ToString(device.temperature) + "/" + fartemp.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            // Written even when zero, unlike WriteInquiryToLog, which prints dashes for zero
            // hours.
            line = "Power-On Hours: " + Conversions.ToString(device.poh) + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

      
        }
        /// <summary>
        /// Appends SCSI inquiry fields line by line in the same append-per-call way; zero DST
        /// hours, power-on hours and temperature are written as dashes instead of numbers.
        /// </summary>
        public static void WriteInquiryToLog(string filename, PubDeclarations.deviceStruct device)
        {

            bool fileExists = My.MyProject.Computer.FileSystem.FileExists(filename);
            if (!fileExists)
            {
                UtilityFunctions.LogToFile(filename, "", device);
            }
            // Each field is concatenated as it stands, so an empty value yields a line ending
            // right after the colon and space.
            string line = "Peripheral Device Type: " + device.SCSIdeviceInfo.peripheralDeviceType.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Product ID: " + device.SCSIdeviceInfo.productID.ToString() + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Copyright: " + device.SCSIdeviceInfo.copyright + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Capacity (Blocks): " + device.SCSIdeviceInfo.capacity + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Block Size (Bytes): " + device.SCSIdeviceInfo.blockSize + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            if (Conversions.ToDouble(device.SCSIdeviceInfo.hoursSinceDST) != 0d)
            {
                line = "Hours Since Last DST: " + device.SCSIdeviceInfo.hoursSinceDST + "\r\n";
            }
            else
            {
                line = "Hours Since Last DST: ---\r\n";
            }

            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            // Zero is treated as unknown and printed as dashes; any other value, negatives
            // included, is printed.
            if (device.poh != 0)
            {
                line = "Power-On Hours: " + device.poh.ToString() + "\r\n";
            }
            else
            {

                line = "Power-On Hours: ---\r\n";
            }

            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Product Revision Level: " + device.SCSIdeviceInfo.productRevLevel + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Servo RAM Release Date: " + device.SCSIdeviceInfo.ramdate + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Servo RAM Release Number: " + device.SCSIdeviceInfo.ramrelease + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Servo ROM Release Date: " + device.SCSIdeviceInfo.romdate + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "Servo ROM Release Number: " + device.SCSIdeviceInfo.romrelease + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
            line = "SCSI Firmware Release Number: " + device.SCSIdeviceInfo.scsifw + "\r\n";
            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);

            // Computed before the zero test, so with temperature 0 it is 32 and goes unused; 45
            // gives 1.8*45+32 = 113, and the checked cast throws on overflow even when the line
            // would show dashes.
            int fartemp = checked((int)Math.Round((1.8d * device.temperature) + 32d));

            // Zero stands for no reading, giving "--/--" in place of both scales.
            if (device.temperature != 0)
            {
                line = "Drive Temperature(C/F): " + Conversions.ToString(device.temperature) + "/" + fartemp.ToString() + "\r\n";
            }
            else
            {
                line = "Drive Temperature(C/F): --/--\r\n";
            }

            My.MyProject.Computer.FileSystem.WriteAllText(filename, line, true);
        }

    }
}
