/*
 * Static helpers for a drive-test application: they update status cells in a device
 * TableLayoutPanel, append header-prefixed log files, recognise pipe-close and abort markers in
 * tool output, and prepare script text for a numbered link. EncryptOrDecryptFile decrypts with
 * Rijndael into the shared runTimeFile list or fdepassword, and DecryptData decrypts with DES into
 * a caller's list. LoadScriptFileToStxCon streams the shared loader lists and runTimeFile down a
 * link, so a script decrypt must come before a load for its lines to be sent. VerifyPassword
 * builds on GetDeviceIndexBySN and LoadScriptFileToStxCon and then polls the link for a verdict.
 * Key and IV bytes come from one password's SHA-512 hash, and IntializeScanCodes must fill the
 * table before TranslateKey searches it.
 */
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using DrasaRio.My;
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using MiteVel.Utilities;

namespace DrasaRio
{
	internal static class UtilityFunctions
	{
		private static bool previousPipeCloseMsg;

        public static void InitUtilityVars()
		{
			previousPipeCloseMsg = false;
		}

		public static void DebugPrint(ref string device, ref string s)
		{
		}
		/// <summary>
		/// Returns the description unchanged when it has text. For null or an empty string it falls
		/// back to "Started " plus the current local date and time in the current culture's default
		/// format.
		/// </summary>
		public static string getLogFromDescription(string description)
		{
			if (string.IsNullOrEmpty(description))
			{
				return "Started " + DateTime.Now.ToString();
			}
			return description;
		}

		/// <summary>
		/// Case-sensitive check for the pipe-closed marker anywhere in the message; a null message
		/// counts as not closed.
		/// </summary>
		public static bool didPipeClose(string message)
		{
			if (message != null && message.Contains("<PIPE_IS_CLOSED>"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// True when any of the three case-sensitive markers appears. The non-short-circuit |
		/// evaluates all three Contains calls, which only happens after the null check has passed.
		/// For example "Fatal: x" returns true while "fatal" does not.
		/// </summary>
		public static bool didTestAbort(string message)
		{
			if (message != null && (message.Contains("Parser Error") | message.Contains("Abort") | message.Contains("Fatal")))
			{
				return true;
			}
			return false;
		}

        /// <summary>
        /// Modal dialog with only an OK button; the call blocks until the user closes it.
        /// </summary>
        public static void DisplayDriveNotSelectedWarning()
		{
			Microsoft.VisualBasic.Interaction.MsgBox("Please select a drive before selecting a test", Microsoft.VisualBasic.MsgBoxStyle.OkOnly, null);
		}

		/// <summary>
		/// Rewrites the status label in column 4 of the device's display row. The Label built on
		/// the first line is discarded at once, and the existing cell control is styled instead. If
		/// that cell is empty the cast yields null and setting Text throws NullReferenceException;
		/// a non-Label control throws InvalidCastException.
		/// </summary>
		public static void UpdateStatus(PubDeclarations.deviceStruct device, string message, TableLayoutPanel tlpDevices)
		{
			Label label = new System.Windows.Forms.Label();
			label = (Label)tlpDevices.GetControlFromPosition(4, device.DisplayRow);
			label.Text = message;
			label.ForeColor = Color.Black;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.Anchor = AnchorStyles.Left;
			label.Dock = DockStyle.Left;
			label.Width = 280;
		}

		/// <summary>
		/// Uses the same cell as UpdateStatus, but the text is the device's CurrentTest immediately
		/// followed by message with no separator, so a caller wanting a space must include it in
		/// message. The colour comes from the caller instead of being reset to black.
		/// </summary>
		public static void AppendToStatus(PubDeclarations.deviceStruct device, string message, Color newcolor, TableLayoutPanel tlpDevices)
		{
			Label label = new System.Windows.Forms.Label();
			label = (Label)tlpDevices.GetControlFromPosition(4, device.DisplayRow);
			label.Text = device.CurrentTest+ message;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.Anchor = AnchorStyles.Left;
			label.Dock = DockStyle.Left;
			label.ForeColor = newcolor;
			label.Width = 280;
		}

		/// <summary>
		/// Resets the check box in column 0 of the device row to unchecked and enabled. The
		/// throwaway CheckBox is replaced by the cell's own control before use.
		/// </summary>
		public static void UpDateCheckMark(PubDeclarations.deviceStruct device, TableLayoutPanel tlpDevices)
		{
			CheckBox checkBox = new System.Windows.Forms.CheckBox();
			checkBox = (CheckBox)tlpDevices.GetControlFromPosition(0, device.DisplayRow);
			checkBox.Checked = false;
			checkBox.Enabled = true;
			// Reassigns the control to the row it already occupies, so its layout position stays
			// the same.
			tlpDevices.SetRow(checkBox, device.DisplayRow);
		}

		/// <summary>
		/// Returns, boxed as object, the point at dblAngle degrees on a circle of intRadius around
		/// the centre. With centre (100, 100), radius 50 and angle 90 the cosine term is about zero
		/// and the sine term is 50, giving roughly (100, 150). Because GDI+ y grows downward,
		/// positive angles turn clockwise on screen.
		/// </summary>
		public static object GetCoordinate(PointF objCircleCenter, int intRadius, double dblAngle)
		{
			PointF pointF = default(PointF);
			// Converts degrees to radians: 180 becomes pi and 90 becomes pi/2.
			dblAngle = (3.1415926535897931 * dblAngle) / 180.0;
            pointF.X = (float)(objCircleCenter.X + intRadius * Math.Cos(dblAngle));
            pointF.Y = (float)(objCircleCenter.Y + intRadius * Math.Sin(dblAngle));
			return pointF;
		}

		/// <summary>
		/// Draws one segment with round caps, so each end extends half the thickness beyond its
		/// point. The Graphics is passed by ref but never reassigned here.
		/// </summary>
		public static void DrawLine(ref Graphics objGraphics, PointF objPointOne, PointF objPointTwo, Color objColor, int intLineThickness)
		{
			Pen objPen = new Pen(new SolidBrush(objColor), intLineThickness);
			objPen.StartCap = System.Drawing.Drawing2D.LineCap.Round;
			objPen.EndCap = System.Drawing.Drawing2D.LineCap.Round;
			objGraphics.DrawLine(objPen, objPointOne, objPointTwo);
		}

		/// <summary>
		/// Appends message to the file and creates the file when it is absent. No newline is added,
		/// so callers supply their own separators.
		/// </summary>
		public static void DebugLog(string filename, string message)
		{
			(new MyComputer()).FileSystem.WriteAllText(filename, message, true);
		}

		/// <summary>
		/// Appends a line to a per-device log, but only when PubDeclarations.logging is set. A
		/// header is written only when the file does not exist yet, so it appears once at the top
		/// of each new log. The attribute keeps the JIT from inlining or optimising this method.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoOptimization | MethodImplOptions.NoInlining)]
		public static void LogToFile(string filename, string message, PubDeclarations.deviceStruct device)
		{
			if (PubDeclarations.logging)
			{
				string thisdir;
				// Saved so the working directory can be put back after the file calls below.
				thisdir = (new MyComputer()).FileSystem.CurrentDirectory;
				if ((new MyComputer()).FileSystem.FileExists(filename) == false)
				{
					// A failure while writing the header shows a dialog but does not stop the
					// message write that follows.
					try
					{
						(new MyComputer()).FileSystem.WriteAllText(filename, "--------------- SeaTools for Windows v", false);
						(new MyComputer()).FileSystem.WriteAllText(filename, MyProject.Application.Info.Version.ToString(), true);
						(new MyComputer()).FileSystem.WriteAllText(filename, " ---------------\r\n", true);
						(new MyComputer()).FileSystem.WriteAllText(filename, DateTime.Now + "\r\n", true);
						// USB devices log the unit serial and model from the SCSI info, each only
						// when it is non-empty.
						if (device.STXInterface == "usb" & !string.IsNullOrEmpty(device.SCSIdeviceInfo.unitSerial))
						{
							string output;
							output = "Unit Serial: " + device.SCSIdeviceInfo.unitSerial + "\r\n";
							(new MyComputer()).FileSystem.WriteAllText(filename, output, true);
						}
						if (device.STXInterface == "usb" & !string.IsNullOrEmpty(device.SCSIdeviceInfo.unitModel))
						{
							string unitModelOutput;
							unitModelOutput = "Unit Model: " + device.SCSIdeviceInfo.unitModel + "\r\n";
							(new MyComputer()).FileSystem.WriteAllText(filename, unitModelOutput, true);
						}
						// Non-USB devices log Model and Serial even when those strings are empty.
						if (device.STXInterface != "usb")
						{
							string modelOutput;
							modelOutput = "Model: " + device.Model + "\r\n";
							(new MyComputer()).FileSystem.WriteAllText(filename, modelOutput, true);
							string serialOutput;
							serialOutput = "Serial Number: " + device.Serial + "\r\n";
							(new MyComputer()).FileSystem.WriteAllText(filename, serialOutput, true);
						}
						// A USB device flagged IsDalvetia, with both model strings present and an
						// upper-cased Model that lacks the excluded maker name, also logs Model
						// and Serial. Its header then carries both the unit identity and the
						// device identity.
						if (!string.IsNullOrEmpty(device.SCSIdeviceInfo.unitModel) & !string.IsNullOrEmpty(device.Model) && device.STXInterface == "usb" && device.IsDalvetia && !device.Model.ToUpper().Contains("SAMSUNG"))
						{
							string usbModelOutput;
							usbModelOutput = "Model: " + device.Model + "\r\n";
							(new MyComputer()).FileSystem.WriteAllText(filename, usbModelOutput, true);
							string usbSerialOutput;
							usbSerialOutput = "Serial Number: " + device.Serial + "\r\n";
							(new MyComputer()).FileSystem.WriteAllText(filename, usbSerialOutput, true);
						}
						// The firmware revision closes every new header regardless of interface.
						string firmwareOutput;
						firmwareOutput = "Firmware Revision: " + device.FWRev + "\r\n";
						(new MyComputer()).FileSystem.WriteAllText(filename, firmwareOutput, true);
					}
					catch (Exception ex)
					{
                        Interaction.MsgBox("Problem logging to file, log not saved", MsgBoxStyle.Information, null);
					}
				}
				// A null message still lets the header be created, so passing null starts a log
				// without a body line.
				if (message != null)
				{
					try
					{
						(new MyComputer()).FileSystem.WriteAllText(filename, message + "\r\n", true);
					}
					catch (Exception ex2)
					{
						Interaction.MsgBox("Problem logging to file, log not saved", MsgBoxStyle.Information, (new MyComputer()).FileSystem.CurrentDirectory);
					}
				}
				(new MyComputer()).FileSystem.CurrentDirectory = thisdir;
			}
		}

		/// <summary>
		/// Returns a boxed bool that is true only when CurrentTest exactly matches one of the seven
		/// listed test names. The comparison is case-sensitive, so "smart" or "Long DST " with a
		/// trailing space give false.
		/// </summary>
		public static object IsRMATest(PubDeclarations.deviceStruct mydevice)
		{
			string temp;
			temp = mydevice.CurrentTest;
			if (temp == "SMART")
			{
				return true;
			}
			if (temp == "Short Generic")
			{
				return true;
			}
			if (temp == "Long Generic")
			{
				return true;
			}
			if (temp == "Short DST")
			{
				return true;
			}
			if (temp == "Long DST")
			{
				return true;
			}
			if (temp == "Fix All Fast")
			{
				return true;
			}
			if (temp == "Fix All Long")
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// Encrypts or decrypts with RijndaelManaged using the given key and IV. It first switches
		/// the working directory to directory so relative file names resolve there, and restores
		/// the previous directory at the end, including after caught exceptions. Decrypting puts
		/// the plaintext into shared state instead of a file, yet the output file is still opened
		/// and truncated, so it ends up empty.
		/// </summary>
		public static void EncryptOrDecryptFile(string strInputFile, string strOutputFile, byte[] bytKey, byte[] bytIV, CryptoAction Direction, string directory)
		{
			FileStream fsInput = null;
			FileStream fsOutput = null;
			string thisdirectory = (new MyComputer()).FileSystem.CurrentDirectory;
			(new MyComputer()).FileSystem.CurrentDirectory = directory;
			try
			{
				fsInput = new System.IO.FileStream(strInputFile, System.IO.FileMode.Open, System.IO.FileAccess.Read);
				fsOutput = new System.IO.FileStream(strOutputFile, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
				// Truncation matters with OpenOrCreate: without it, a shorter new output would
				// leave trailing bytes from a larger earlier file.
				fsOutput.SetLength(0L);
				// Reads 4096 bytes at a time; the buffer's extra element is never filled.
				byte[] bytBuffer = new byte[4097];
				long lngCount = 0L;
				long lngFileLength = fsInput.Length;
				CryptoStream encryptdecryptStream = null;
				RijndaelManaged rijn = new RijndaelManaged();
				switch (Direction)
				{
					case CryptoAction.ActionEncrypt:
						encryptdecryptStream = new CryptoStream(fsOutput, rijn.CreateEncryptor(bytKey, bytIV), CryptoStreamMode.Write);
						// lngCount tracks the bytes consumed. For example, a 10000-byte file takes
						// reads of 4096, 4096 and 1808 before the loop ends.
						while (lngCount < lngFileLength)
						{
							int bytesread = fsInput.Read(bytBuffer, 0, 4096);
							encryptdecryptStream.Write(bytBuffer, 0, bytesread);
							lngCount = checked(lngCount + (long)bytesread);
						}
						break;
					case CryptoAction.ActionDecrypt:
					{
						encryptdecryptStream = new CryptoStream(fsInput, rijn.CreateDecryptor(bytKey, bytIV), CryptoStreamMode.Read);
						string importedscript = null;
						StreamReader decryptFSreader = new StreamReader(encryptdecryptStream);
						// Script files are recognised by ".xss" anywhere in the input path, not
						// only as an extension, and their lines replace the contents of
						// runTimeFile.
						if (strInputFile.Contains(".xss"))
						{
							PubDeclarations.runTimeFile.Clear();
							while (decryptFSreader.Peek() != -1)
							{
								string dataScriptLine = decryptFSreader.ReadLine();
								// Lines containing // anywhere are dropped whole, and so are empty
								// lines. Lines containing # get a CRLF appended; other lines are
								// stored bare.
								if (!dataScriptLine.Contains("//") & dataScriptLine.Length > 0)
								{
									if (dataScriptLine.Contains("#"))
									{
										PubDeclarations.runTimeFile.Add(dataScriptLine + "\r\n");
									}
									else
									{
										PubDeclarations.runTimeFile.Add(dataScriptLine);
									}
									importedscript = dataScriptLine;
								}
							}
							// A trailing CRLF entry ends the script list.
							PubDeclarations.runTimeFile.Add("\r\n");
						}
						else
						{
							// Any other file is read as a password file. Every line overwrites
							// fdepassword, so only the last line is kept, and an empty file leaves
							// the previous value in place.
							while (decryptFSreader.Peek() != -1)
							{
								PubDeclarations.fdepassword = decryptFSreader.ReadLine();
							}
						}
						break;
					}
				}
				// Closing the CryptoStream first flushes the final padded block when encrypting,
				// and it also closes the stream it wraps. The later Close calls on an already
				// closed FileStream do nothing.
				encryptdecryptStream.Close();
				fsInput.Close();
				fsOutput.Close();
			}
			catch (Exception ex) when (ex is FileNotFoundException)
			{
				// Only a missing file gets a dialog. Any other failure is swallowed silently after
				// the open streams are closed.
				Interaction.MsgBox("Please check to make sure the path and filename are correct and if the file exists.", MsgBoxStyle.Exclamation, "Invalid Path or Filename");
				ProjectData.ClearProjectError();
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				fsInput?.Close();
				fsOutput?.Close();
				ProjectData.ClearProjectError();
			}
			(new MyComputer()).FileSystem.CurrentDirectory = thisdirectory;
		}

		/// <summary>
		/// Decrypts a DES file line by line into decryptedFile, which is cleared first so it holds
		/// only this file's lines. Text from the first // to the end of a line is cut off, and
		/// lines left empty are skipped. For example "abc // note" is kept as "abc " plus CRLF,
		/// while "// note" is dropped. Every kept line gets a CRLF, and a lone CRLF entry is
		/// appended last.
		/// </summary>
		public static void DecryptData(string inName, byte[] desKey, byte[] desIV, ref ArrayList decryptedFile)
		{
			byte[] bytBuffer = null;
			string lastline = null;
			decryptedFile.Clear();
			FileStream fsRead = new System.IO.FileStream(inName, System.IO.FileMode.Open, System.IO.FileAccess.Read);
			bytBuffer = new byte[4097];
			long lngCount = 0L;
			long lngFileLength = fsRead.Length;
			DESCryptoServiceProvider des = new DESCryptoServiceProvider();
			CryptoStream decStream = new System.Security.Cryptography.CryptoStream(fsRead, des.CreateDecryptor(desKey, desIV), CryptoStreamMode.Read);
			StreamReader decryptFSreader;
			decryptFSreader = new StreamReader(decStream);
			lastline = null;
			while (decryptFSreader.Peek() != -1)
			{
				string dataScriptLine = decryptFSreader.ReadLine();
				if (dataScriptLine.Contains("//"))
				{
					int markerlocation = dataScriptLine.IndexOf("//");
					dataScriptLine = Strings.Left(dataScriptLine, markerlocation);
				}
				if (dataScriptLine.Length > 0)
				{
					decryptedFile.Add(dataScriptLine + "\r\n");
					lastline = dataScriptLine;
				}
			}
			decryptedFile.Add("\r\n");
			decStream.Close();
		}

		/// <summary>
		/// Collects the serials of devices that support FDE and have ATA security enabled. Devices
		/// sit at indices 1 through deviceCount, so index 0 is never examined and a deviceCount of
		/// 0 returns an empty list.
		/// </summary>
		public static ArrayList GetSerialNumberOfFDEDrives()
		{
			ArrayList serialArray = new ArrayList();
			int num = 1;
			int num2 = PubDeclarations.deviceCount;
			for (int i = num; i <= num2; i++)
			{
				if (PubDeclarations.myDevices[i].fdeSupported & PubDeclarations.myDevices[i].ATAdeviceInfo.SecurityEnabled)
				{
					serialArray.Add(PubDeclarations.myDevices[i].Serial);
				}
			}
			return serialArray;
		}

		/// <summary>
		/// Builds an 8-byte key from the first 8 bytes of the SHA-512 hash of the password's
		/// per-character ANSI codes. CreateIV takes bytes 8 to 15 of the same hash, so one password
		/// yields a matching key and IV. An empty password hashes an empty array rather than
		/// failing. Inside the checked block, a character whose Asc value exceeds 255 raises
		/// OverflowException.
		/// </summary>
		public static byte[] CreateKey(string strPassword)
		{
			char[] tempArray = strPassword.ToCharArray();

			byte[] desKey = new byte[(tempArray.GetUpperBound(0) + 1)];
			int i;
			int num;
			byte[] Key;
			checked
			{
				int z = tempArray.GetUpperBound(0);
				for (i = 0; i <= z; i++)
				{
					desKey[i] = (byte)Strings.Asc(tempArray[i]);
				}
				SHA512Managed sha512 = new SHA512Managed();
				byte[] Temp = sha512.ComputeHash(desKey);
				Key = new byte[8];
				for (num = 0; num <= 7; num++)
				{
					Key[num] = Temp[num];
				}
			}
			return Key;
		}

		/// <summary>
		/// Uses the same byte conversion and hash as CreateKey, but the IV takes the next eight
		/// hash bytes. The loop runs num from 8 to 15 and stores Temp[num] at IV[num - 8], so IV[0]
		/// is Temp[8] and IV[7] is Temp[15].
		/// </summary>
		public static byte[] CreateIV(string strPassword)
		{
			char[] tempArray;
			tempArray = strPassword.ToCharArray();
			byte[] desIV;
			desIV = new byte[(tempArray.GetUpperBound(0) + 1)];
			int i;
			int num;
			checked
			{
				int z;
				z = tempArray.GetUpperBound(0);
				for (i = 0; i <= z; i++)
				{
					desIV[i] = (byte)Strings.Asc(tempArray[i]);
				}
			}
			SHA512Managed sha512;
			sha512 = new System.Security.Cryptography.SHA512Managed();
			byte[] Temp;
			Temp = sha512.ComputeHash(desIV);
			byte[] IV;
			IV = new byte[8];
			num = 8;
			do
			{
				IV[(checked(num - 8))] = Temp[num];
				checked
				{
					num++;
				}
			}
			while (num <= 15);
			return IV;
		}

		/// <summary>
		/// Works like GetSerialNumberOfFDEDrives but without the security-enabled condition, so it
		/// lists every FDE-capable device in slots 1 through deviceCount.
		/// </summary>
		public static ArrayList GetFDEBiosDrivesSN()
		{
			ArrayList serialArray;
			serialArray = new ArrayList();
			int num;
			num = 1;
			int num2;
			num2 = PubDeclarations.deviceCount;
			int i;
			for (i = num; i <= num2; i = checked(i + 1))
			{
				if (PubDeclarations.myDevices[i].fdeSupported)
				{
					serialArray.Add(PubDeclarations.myDevices[i].Serial);
				}
			}
			return serialArray;
		}

		/// <summary>
		/// Returns the first 1-based device index whose Serial equals sn under binary,
		/// case-sensitive comparison, or -1 when none match. Operators.CompareString treats null
		/// and the empty string as equal, so a null sn matches a device with an empty serial.
		/// </summary>
		public static int GetDeviceIndexBySN(string sn)
		{
			int num;
			num = 1;
			int num2;
			num2 = PubDeclarations.deviceCount;
			int i;
			for (i = num; i <= num2; i = checked(i + 1))
			{
				if (Operators.CompareString(PubDeclarations.myDevices[i].Serial, sn, false) == 0)
				{
					return i;
				}
			}
			return -1;
		}


		/// <summary>
		/// Asks the script engine on a newly assigned link whether pw unlocks the device with
		/// serial sn; sn must belong to a listed device. userMaster is passed through as the first
		/// script argument. In scan-code mode pw is read as pairs of hex digits; otherwise it is
		/// quoted into the script text as given, without escaping.
		/// </summary>
		public static bool VerifyPassword(string sn, string pw, int userMaster, bool scanCode)
		{
			int deviceIndex;
			deviceIndex = GetDeviceIndexBySN(sn);
			// The device is assigned a free link before the script is loaded onto it, and the
			// loader always runs with the "apti" interface here.
			PubDeclarations.myDevices[deviceIndex].LinkNumber = Conversions.ToInteger(PubDeclarations.myLinks.GetAvailableLink());
			LoadScriptFileToStxCon(PubDeclarations.myDevices[deviceIndex].LinkNumber, "apti");
			string outstring = null;
			string command = null;
			if (scanCode)
			{
				int index = 0;
				// Declares a 32-byte buffer in the script and zeroes it, so bytes past the end of
				// the password read as 0.
				command = "uchar upw[32];\r\n";
				StxLinkCommunication.Link_Write(PubDeclarations.myDevices[deviceIndex].LinkNumber, ref command);
				command = "memset(upw, 0, 32);\r\n";
				StxLinkCommunication.Link_Write(PubDeclarations.myDevices[deviceIndex].LinkNumber, ref command);
				int num;
				// Each pass consumes two hex characters: pw "1E30" emits upw[0] = 0x1E; and then
				// upw[1] = 0x30;. An odd-length pw makes pw[num + 1] run past the end and throw
				// IndexOutOfRangeException.
				int num2 = checked(pw.Length - 1);
				for (num = 0; num <= num2; num = checked(num + 2))
				{
					outstring = string.Format("upw[{0}] = 0x{1}{2};\r\n", index, pw[num], pw[checked(num + 1)]);
					StxLinkCommunication.Link_Write(PubDeclarations.myDevices[deviceIndex].LinkNumber, ref outstring);
					index = checked(index + 1);
				}
				outstring = "TestPassword(" + userMaster + ",upw);\r\n";
			}
			else
			{
				outstring = "TestPasswordText(" + userMaster + ",\"" + pw + "\");\r\n";
			}
			// Only this final line is sent with execute, after all the buffer assignments have
			// been written.
			StxLinkCommunication.Link_Write_With_Execute(PubDeclarations.myDevices[deviceIndex].LinkNumber, ref outstring);
			int loop2;
			loop2 = 0;
			// Polls for up to 15 lines. A line containing "100" means success and one containing
			// "Fail" means failure; anything else sleeps 250 ms and tries again. "100" is tested
			// first, so a line holding both counts as success. After 15 unmatched lines loop2
			// exceeds 14 and the result is false.
			while (true)
			{
				string lineEnd = "\r\n";
				string failMarker = "Fail";
				outstring = Conversions.ToString(PubDeclarations.myLinks.Get_Next_Line(PubDeclarations.myDevices[deviceIndex].LinkNumber, ref lineEnd, ref failMarker));
				string vp = "VerifyPassword";
				DebugPrint(ref vp, ref outstring);
				if (outstring.Contains("100"))
				{
					return true;
				}
				if (outstring.Contains("Fail"))
				{
					return false;
				}
				System.Threading.Thread.Sleep(250);
				checked
				{
					loop2++;
				}
				if (loop2 > 14)
				{
					return false;
				}
			}
		}

        /// <summary>
        /// Resets the script engine on the pipe and sends one interface's script in a fixed order:
        /// clear, a use directive, the general loader lines, the interface's own loader lines, the
        /// runTimeFile lines, an empty execute, then the error-handler registrations. "usb" selects
        /// the spti directive but uses the USB loader list, and it registers no handlers. Any other
        /// interface string sends only the clear, the general and runtime lines, and the empty
        /// execute.
        /// </summary>
        public static void LoadScriptFileToStxCon(int pipeNumber, string STXinterface)
		{
			int i;
			string tempstring;
			tempstring = null;
			string command = "#clearall;";
			StxLinkCommunication.Link_Write_With_Execute(pipeNumber, ref command);
			if (Operators.CompareString(STXinterface, "apti", false) == 0)
			{
				command = "use apti;";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
			}
			else if (Operators.CompareString(STXinterface, "spti", false) == 0)
			{
				command = "use spti;";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
			}
			else if (Operators.CompareString(STXinterface, "usb", false) == 0)
			{
				command = "use spti;";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
			}
			// Count - 1 is -1 for an empty list, so the loop body is skipped.
			int num2 = checked(PubDeclarations.loaderFileGeneral.Count - 1);
			for (i = 0; i <= num2; i = checked(i + 1))
			{
				tempstring = Conversions.ToString(PubDeclarations.loaderFileGeneral[i]);
				StxLinkCommunication.Link_Write(pipeNumber, ref tempstring);
			}
			if (Operators.CompareString(STXinterface, "apti", false) == 0)
			{
				int checked2 = checked(PubDeclarations.loaderFileATA.Count - 1);
				for (i = 0; i <= checked2; i = checked(i + 1))
				{
					tempstring = Conversions.ToString(PubDeclarations.loaderFileATA[i]);
					StxLinkCommunication.Link_Write(pipeNumber, ref tempstring);
				}
				int checked3 = checked(PubDeclarations.loaderFileIScanATA.Count - 1);
				for (i = 0; i <= checked3; i = checked(i + 1))
				{
					tempstring = Conversions.ToString(PubDeclarations.loaderFileIScanATA[i]);
					StxLinkCommunication.Link_Write(pipeNumber, ref tempstring);
				}
			}
			else if (Operators.CompareString(STXinterface, "spti", false) == 0)
			{
				int checked4 = checked(PubDeclarations.loaderFileSCSI.Count - 1);
				for (i = 0; i <= checked4; i = checked(i + 1))
				{
					tempstring = Conversions.ToString(PubDeclarations.loaderFileSCSI[i]);
					StxLinkCommunication.Link_Write(pipeNumber, ref tempstring);
				}
			}
			else if (Operators.CompareString(STXinterface, "usb", false) == 0)
			{
				int checked5 = checked(PubDeclarations.loaderFileUSB.Count - 1);
				for (i = 0; i <= checked5; i = checked(i + 1))
				{
					tempstring = Conversions.ToString(PubDeclarations.loaderFileUSB[i]);
					StxLinkCommunication.Link_Write(pipeNumber, ref tempstring);
				}
			}
			int checked6 = checked(PubDeclarations.runTimeFile.Count - 1);
			for (i = 0; i <= checked6; i = checked(i + 1))
			{
				tempstring = Conversions.ToString(PubDeclarations.runTimeFile[i]);
				StxLinkCommunication.Link_Write(pipeNumber, ref tempstring);
			}
			// Separates the loaded text from the handler registrations with an execute step. The
			// handler lines after it are written without execute.
			command = "";
			StxLinkCommunication.Link_Write_With_Execute(pipeNumber, ref command);
			if (Operators.CompareString(STXinterface, "apti", false) == 0)
			{
				command = "PushEH(\"EHata\", SeaToolsAptiErrorHandler );";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
				command = "PushEH(\"DiagAtaTransportErrorHandler\" , SeaToolsAtaTransportErrorHandler );";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
			}
			else if (Operators.CompareString(STXinterface, "spti", false) == 0)
			{
				command = "PushEH(\"DiagScsiSenseErrorHandler\" , SeaToolsScsiSenseErrorHandler );";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
				command = "PushEH(\"EHscsi\", SeaToolsSptiErrorHandler );";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
				command = "PushEH(\"DiagScsiTransportErrorHandler\" , SeaToolsScsiTransportErrorHandler );";
				StxLinkCommunication.Link_Write(pipeNumber, ref command);
			}
		}

		/// <summary>
		/// Rotates letters by 13 within their case and digits by 5; other characters pass through
		/// Asc and Chr with their code unchanged. Applying it twice restores the input. For example
		/// "a" (97) becomes 110 "n", "z" (122) becomes 109 "m", "3" (51) becomes 56 "8" and "7"
		/// (55) becomes 50 "2". The string is passed by ref but not modified; a new string is
		/// returned.
		/// </summary>
		public static string ConvertToROT18(ref string originalString)
		{
			checked
			{
				char[] encodedArray = originalString.ToCharArray();
				int az1 = 97;
				int az2 = 109;
				int az3 = 122;
				int AZ1 = 65;
				int AZ2 = 77;
				int AZ3 = 90;
				int num0 = 48;
				int num1 = 52;
				// num1 and num2 are both 52, so "4" is caught by the first digit branch and
				// becomes "9", while "5" through "9" take the second branch.
				int num2 = 52;
				int num3 = 57;
				
				int i;
				int lower = 0;
				int upper = (int)(encodedArray.Length - 1);
				int i2;
				for (i2 = lower; i2 <= upper; i2++)
				{
					i = (int)Strings.Asc(encodedArray[i2]);
					if (i >= az1 && i <= az3)
					{
						if (i > az2)
						{
							i -= 13;
						}
						else
						{
							i += 13;
						}
					}
					else if (i >= AZ1 && i <= AZ3)
					{
						if (i > AZ2)
						{
							i -= 13;
						}
						else
						{
							i += 13;
						}
					}
					else if (i >= num0 && i <= num1)
					{
						i += 5;
					}
					else if (i >= num2 && i <= num3)
					{
						i -= 5;
					}
					encodedArray[i2] = (char)Strings.Chr(i);
				}
				return new string(encodedArray);
			}
		}

		/// <summary>
		/// Fills KeyScanCodes entries 0 to 44, each pairing a scan code with two characters.
		/// TranslateKey searches exactly indices 0 to 44, so this must run first, and an entry
		/// added past 44 would not be found.
		/// </summary>
		public static void IntializeScanCodes()
		{
            PubDeclarations.KeyScanCodes[0].ScanCode = 2;
			PubDeclarations.KeyScanCodes[0].KeysByte0 = '1';
			PubDeclarations.KeyScanCodes[0].KeysByte1 = '!';
			
			PubDeclarations.KeyScanCodes[1].ScanCode = 3;
			PubDeclarations.KeyScanCodes[1].KeysByte0 = '2';
			PubDeclarations.KeyScanCodes[1].KeysByte1 = '@';
			
			PubDeclarations.KeyScanCodes[2].ScanCode = 4;
			PubDeclarations.KeyScanCodes[2].KeysByte0 = '3';
			PubDeclarations.KeyScanCodes[2].KeysByte1 = '#';

			PubDeclarations.KeyScanCodes[3].ScanCode = 5;
			PubDeclarations.KeyScanCodes[3].KeysByte0 = '4';
			PubDeclarations.KeyScanCodes[3].KeysByte1 = '$';
            
			PubDeclarations.KeyScanCodes[4].ScanCode = 6;
			PubDeclarations.KeyScanCodes[4].KeysByte0 = '5';
			PubDeclarations.KeyScanCodes[4].KeysByte1 = '%';
            
			PubDeclarations.KeyScanCodes[5].ScanCode = 7;
			PubDeclarations.KeyScanCodes[5].KeysByte0 = '6';
			PubDeclarations.KeyScanCodes[5].KeysByte1 = '^';
            
			PubDeclarations.KeyScanCodes[6].ScanCode = 8;
			PubDeclarations.KeyScanCodes[6].KeysByte0 = '7';
			PubDeclarations.KeyScanCodes[6].KeysByte1 = '&';

            PubDeclarations.KeyScanCodes[7].ScanCode = 9;
			PubDeclarations.KeyScanCodes[7].KeysByte0 = '8';
			PubDeclarations.KeyScanCodes[7].KeysByte1 = '*';
            
			PubDeclarations.KeyScanCodes[8].ScanCode = 10;
			PubDeclarations.KeyScanCodes[8].KeysByte0 = '9';
			PubDeclarations.KeyScanCodes[8].KeysByte1 = '(';
            
			PubDeclarations.KeyScanCodes[9].ScanCode = 11;
			
			PubDeclarations.KeyScanCodes[9].KeysByte0 = '0';
			
			PubDeclarations.KeyScanCodes[9].KeysByte1 = ')';
            
			PubDeclarations.KeyScanCodes[10].ScanCode = 12;
			
			PubDeclarations.KeyScanCodes[10].KeysByte0 = '-';
			
			PubDeclarations.KeyScanCodes[10].KeysByte1 = '_';
            
			PubDeclarations.KeyScanCodes[11].ScanCode = 13;
			
			PubDeclarations.KeyScanCodes[11].KeysByte0 = '=';
			
			PubDeclarations.KeyScanCodes[11].KeysByte1 = '+';

			
			PubDeclarations.KeyScanCodes[12].ScanCode = 16;
			
			PubDeclarations.KeyScanCodes[12].KeysByte0 = 'q';
			
			PubDeclarations.KeyScanCodes[12].KeysByte1 = 'Q';
            
			PubDeclarations.KeyScanCodes[13].ScanCode = 17;
			
			PubDeclarations.KeyScanCodes[13].KeysByte0 = 'w';
			
			PubDeclarations.KeyScanCodes[13].KeysByte1 = 'W';

			
			PubDeclarations.KeyScanCodes[14].ScanCode = 18;
			
			PubDeclarations.KeyScanCodes[14].KeysByte0 = 'e';
			
			PubDeclarations.KeyScanCodes[14].KeysByte1 = 'E';
            
			PubDeclarations.KeyScanCodes[15].ScanCode = 19;
			
			PubDeclarations.KeyScanCodes[15].KeysByte0 = 'r';
			
			PubDeclarations.KeyScanCodes[15].KeysByte1 = 'R';
            
			PubDeclarations.KeyScanCodes[16].ScanCode = 20;
			
			PubDeclarations.KeyScanCodes[16].KeysByte0 = 't';
			
			PubDeclarations.KeyScanCodes[16].KeysByte1 = 'T';
            
			PubDeclarations.KeyScanCodes[17].ScanCode = 21;
			
			PubDeclarations.KeyScanCodes[17].KeysByte0 = 'y';
			
			PubDeclarations.KeyScanCodes[17].KeysByte1 = 'Y';
            
			PubDeclarations.KeyScanCodes[18].ScanCode = 22;
			
			PubDeclarations.KeyScanCodes[18].KeysByte0 = 'u';
			
			PubDeclarations.KeyScanCodes[18].KeysByte1 = 'U';
            
			PubDeclarations.KeyScanCodes[19].ScanCode = 23;
			
			PubDeclarations.KeyScanCodes[19].KeysByte0 = 'i';
			
			PubDeclarations.KeyScanCodes[19].KeysByte1 = 'I';
            
			PubDeclarations.KeyScanCodes[20].ScanCode = 24;
			
			PubDeclarations.KeyScanCodes[20].KeysByte0 = 'o';
			
			PubDeclarations.KeyScanCodes[20].KeysByte1 = 'O';
            
			PubDeclarations.KeyScanCodes[21].ScanCode = 25;
			
			PubDeclarations.KeyScanCodes[21].KeysByte0 = 'p';
			
			PubDeclarations.KeyScanCodes[21].KeysByte1 = 'P';
            
			PubDeclarations.KeyScanCodes[22].ScanCode = 26;
			
			PubDeclarations.KeyScanCodes[22].KeysByte0 = '[';
			
			PubDeclarations.KeyScanCodes[22].KeysByte1 = '{';
            
			PubDeclarations.KeyScanCodes[23].ScanCode = 27;
			
			PubDeclarations.KeyScanCodes[23].KeysByte0 = ']';
			
			PubDeclarations.KeyScanCodes[23].KeysByte1 = '}';
            
			PubDeclarations.KeyScanCodes[24].ScanCode = 30;
			
			PubDeclarations.KeyScanCodes[24].KeysByte0 = 'a';
			
			PubDeclarations.KeyScanCodes[24].KeysByte1 = 'A';
			
			PubDeclarations.KeyScanCodes[25].ScanCode = 31;
			
			PubDeclarations.KeyScanCodes[25].KeysByte0 = 's';
			
			PubDeclarations.KeyScanCodes[25].KeysByte1 = 'S';
            
			PubDeclarations.KeyScanCodes[26].ScanCode = 32;
			
			PubDeclarations.KeyScanCodes[26].KeysByte0 = 'd';
			
			PubDeclarations.KeyScanCodes[26].KeysByte1 = 'D';
            
			PubDeclarations.KeyScanCodes[27].ScanCode = 33;
			
			PubDeclarations.KeyScanCodes[27].KeysByte0 = 'f';
			
			PubDeclarations.KeyScanCodes[27].KeysByte1 = 'F';
            
			PubDeclarations.KeyScanCodes[28].ScanCode = 34;
			
			PubDeclarations.KeyScanCodes[28].KeysByte0 = 'g';
			
			PubDeclarations.KeyScanCodes[28].KeysByte1 = 'G';
            
			PubDeclarations.KeyScanCodes[29].ScanCode = 35;
			
			PubDeclarations.KeyScanCodes[29].KeysByte0 = 'h';
			
			PubDeclarations.KeyScanCodes[29].KeysByte1 = 'H';
            
			PubDeclarations.KeyScanCodes[30].ScanCode = 36;
			
			PubDeclarations.KeyScanCodes[30].KeysByte0 = 'j';
			
			PubDeclarations.KeyScanCodes[30].KeysByte1 = 'J';
            
			PubDeclarations.KeyScanCodes[31].ScanCode = 37;
			
			PubDeclarations.KeyScanCodes[31].KeysByte0 = 'k';
			
			PubDeclarations.KeyScanCodes[31].KeysByte1 = 'K';
            
			PubDeclarations.KeyScanCodes[32].ScanCode = 38;
			
			PubDeclarations.KeyScanCodes[32].KeysByte0 = 'l';
			
			PubDeclarations.KeyScanCodes[32].KeysByte1 = 'L';
            
			PubDeclarations.KeyScanCodes[33].ScanCode = 39;
			
			PubDeclarations.KeyScanCodes[33].KeysByte0 = ';';
			
			PubDeclarations.KeyScanCodes[33].KeysByte1 = ':';
			
			// Unlike the entries around it, this one keeps the backslash in KeysByte1.
			// TranslateKey tests both fields and handles backslash before the table anyway, so
			// either order gives scan code 43.
			PubDeclarations.KeyScanCodes[34].ScanCode = 43;
			
			PubDeclarations.KeyScanCodes[34].KeysByte0 = '|';
			
			PubDeclarations.KeyScanCodes[34].KeysByte1 = '\\';
            
			PubDeclarations.KeyScanCodes[35].ScanCode = 44;
			
			PubDeclarations.KeyScanCodes[35].KeysByte0 = 'z';
			
			PubDeclarations.KeyScanCodes[35].KeysByte1 = 'Z';
            
			PubDeclarations.KeyScanCodes[36].ScanCode = 45;
			
			PubDeclarations.KeyScanCodes[36].KeysByte0 = 'x';
			
			PubDeclarations.KeyScanCodes[36].KeysByte1 = 'X';
            
			PubDeclarations.KeyScanCodes[37].ScanCode = 46;
			
			PubDeclarations.KeyScanCodes[37].KeysByte0 = 'c';
			
			PubDeclarations.KeyScanCodes[37].KeysByte1 = 'C';
            
			PubDeclarations.KeyScanCodes[38].ScanCode = 47;
			
			PubDeclarations.KeyScanCodes[38].KeysByte0 = 'v';
			
			PubDeclarations.KeyScanCodes[38].KeysByte1 = 'V';
            
			PubDeclarations.KeyScanCodes[39].ScanCode = 48;
			
			PubDeclarations.KeyScanCodes[39].KeysByte0 = 'b';
			
			PubDeclarations.KeyScanCodes[39].KeysByte1 = 'B';
            
			PubDeclarations.KeyScanCodes[40].ScanCode = 49;
			
			PubDeclarations.KeyScanCodes[40].KeysByte0 = 'n';
			
			PubDeclarations.KeyScanCodes[40].KeysByte1 = 'N';
            
			PubDeclarations.KeyScanCodes[41].ScanCode = 50;
			
			PubDeclarations.KeyScanCodes[41].KeysByte0 = 'm';
			
			PubDeclarations.KeyScanCodes[41].KeysByte1 = 'M';
			
			PubDeclarations.KeyScanCodes[42].ScanCode = 51;
			
			PubDeclarations.KeyScanCodes[42].KeysByte0 = ',';
			
			PubDeclarations.KeyScanCodes[42].KeysByte1 = '<';
            
			PubDeclarations.KeyScanCodes[43].ScanCode = 52;
			
			PubDeclarations.KeyScanCodes[43].KeysByte0 = '.';
			
			PubDeclarations.KeyScanCodes[43].KeysByte1 = '>';
			
			PubDeclarations.KeyScanCodes[44].ScanCode = 53;
			
			PubDeclarations.KeyScanCodes[44].KeysByte0 = '/';
			
			PubDeclarations.KeyScanCodes[44].KeysByte1 = '?';
		}

		/// <summary>
		/// Returns a key's scan code as an upper-case hex string without leading zeros, so codes
		/// below 16 give a single digit. For example "Q" matches entry 12 through KeysByte1 and
		/// yields Hex(16) = "10", while "1" yields "2". Backslash, both quote characters and space
		/// are answered before the table search, as "2B", "28" and "39". Keys that are not found
		/// return "0".
		/// </summary>
		public static string TranslateKey(char key)
		{
			if (key == '\\')
			{
				return Conversion.Hex(43);
			}
			if (key == '"' | key == '\'')
			{
				return Conversion.Hex(40);
			}
			if (key == ' ')
			{
				return Conversion.Hex(57);
			}
			int num = 0;
			// Searches indices 0 to 44 and returns the first entry that matches either field.
			do
			{
				if ((key == PubDeclarations.KeyScanCodes[num].KeysByte1 | key == PubDeclarations.KeyScanCodes[num].KeysByte0))
				{
					return Conversion.Hex(PubDeclarations.KeyScanCodes[num].ScanCode);
				}
				checked
				{
					num++;
				}
			}
			while (num <= 44);
			return Conversions.ToString(0);
		}

		/// <summary>
		/// Writes data DES-encrypted to outName, truncating any existing file first. Each character
		/// becomes one byte via Convert.ChangeType, which throws OverflowException for characters
		/// above 255. The 4097-byte buffer limits data to 4097 characters; longer input throws
		/// IndexOutOfRangeException.
		/// </summary>
		public static void EncryptData(string data, string outName, byte[] desKey, byte[] desIV)
		{
			byte[] bytBuffer;
			FileStream fsEncrypted = new System.IO.FileStream(outName, System.IO.FileMode.OpenOrCreate, System.IO.FileAccess.Write);
			fsEncrypted.SetLength(0L);
			bytBuffer = new byte[4097];
			checked
			{
				int i;
				long l_count = 0L;
				DESCryptoServiceProvider des = new DESCryptoServiceProvider();
				CryptoStream encStream = new System.Security.Cryptography.CryptoStream(fsEncrypted, des.CreateEncryptor(desKey, desIV), CryptoStreamMode.Write);
				Console.WriteLine("Encrypting...");
				int lower = 0;
				int upper = data.Length - 1;
				for (i = lower; i <= upper; i++)
				{
					bytBuffer[i] = (byte)Convert.ChangeType(data[i], TypeCode.Byte);
				}
				encStream.Write(bytBuffer, 0, data.Length);
				// This value only feeds the console message. Dividing by BlockSize (64 for DES)
				// and multiplying back returns data.Length, e.g. 10 / 64 * 64 = 10.
				l_count = Convert.ToInt32((double)l_count + (double)data.Length / (double)des.BlockSize * (double)des.BlockSize);
				Console.WriteLine("Processed {0} bytes, {1} bytes total", data.Length, l_count);
				// Closing flushes the final padded DES block and closes the file; without it the
				// ciphertext would be incomplete.
				encStream.Close();
			}
		}

		/// <summary>
		/// Deletes the file if it exists and swallows any exception, for example from a locked
		/// file, so the caller is never told whether the delete happened.
		/// </summary>
		public static void EraseSSFileIfExists(string filename)
		{
			try
			{
				string originalPath = (new MyComputer()).FileSystem.CurrentDirectory;
				if ((new MyComputer()).FileSystem.FileExists(filename))
				{
					(new MyComputer()).FileSystem.DeleteFile(filename);
				}
				(new MyComputer()).FileSystem.CurrentDirectory = originalPath;
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
		}

		/// <summary>
		/// Downloads a web page and takes the text between the "File Version:" marker and the next
		/// "&lt;br /&gt;". It returns a boxed true only when that dotted version is newer than the
		/// running assembly's version. Any failure, such as no network or fewer than four dotted
		/// fields, is swallowed and yields false.
		/// </summary>
		public static object IsUpdateOfST4WAvailableFromWeb()
		{
			StreamReader objReader;
			Stream responseStreamST4Webpage0 = null;
			objReader = null;
			bool isSTResultReady = false;
			try
			{
                string st4projectDocument = "http://www.vendor.example/ww/v/index.jsp?locale=en-US&name=seatools-win";

                WebRequest webReqST4Page = WebRequest.Create(st4projectDocument);
				WebResponse webRspST4Page = webReqST4Page.GetResponse();

				responseStreamST4Webpage0 = webRspST4Page.GetResponseStream();
				objReader = new StreamReader(responseStreamST4Webpage0);
				string ST4Webpage0 = objReader.ReadToEnd();

				string fileVersionMarker = "<strong>File Version:</strong>";
				int markerLocationInSt4webpage = 0;
				// InStr is 1-based and case-insensitive here. The version text starts right after
				// the marker, and its length is the gap up to the following "<br />".
				markerLocationInSt4webpage = Strings.InStr(1, ST4Webpage0, fileVersionMarker, Constants.vbTextCompare);
				int versionStartInSt4webpage = checked(markerLocationInSt4webpage + fileVersionMarker.Length);
				int versionEndInSt4webpage = 0;
				versionEndInSt4webpage = Strings.InStr(versionStartInSt4webpage, ST4Webpage0, "<br />", Constants.vbTextCompare);
				string buildNumPortion = Strings.Mid(ST4Webpage0, versionStartInSt4webpage,
					checked(versionEndInSt4webpage - versionStartInSt4webpage));

				buildNumPortion = Strings.LTrim(Strings.RTrim(buildNumPortion));

				int webMajorVersion = 0;
				int webMicroVersion = 0;
				int webMinorVersion = 0;
				int webRevisionVersion = 0;
				// Fields are read by position as major, minor, third and fourth, and the third is
				// compared with the assembly's Build. Val turns non-numeric text into 0, and a
				// missing field throws, which ends in false.
				string[] fileversionNumberPortion = Strings.Split(
					buildNumPortion,
					".", -1, CompareMethod.Binary);

				webMajorVersion = (int)Math.Round(Conversion.Val(fileversionNumberPortion[0]));
				webMicroVersion = (int)Math.Round(Conversion.Val(fileversionNumberPortion[2]));
                webMinorVersion = (int)Math.Round(Conversion.Val(fileversionNumberPortion[1]));
				webRevisionVersion = (int)Math.Round(Conversion.Val(fileversionNumberPortion[3]));
				Version fileVersion = Assembly.GetExecutingAssembly().GetName().Version;
				
				if (fileVersion.Major < webMajorVersion)
				{
					isSTResultReady = true;
				}
				else if (fileVersion.Major == webMajorVersion)
				{
					if (fileVersion.Minor < webMinorVersion)
					{
						isSTResultReady = true;
					}
					else if (fileVersion.Minor == webMinorVersion)
                    {
						if (fileVersion.Build < webMicroVersion)
						{
							isSTResultReady = true;
						}
						else if (fileVersion.Build == webMicroVersion)
						{
							// MinorRevision is the low 16 bits of the assembly's Revision, which
							// equals Revision for revisions up to 65535.
							if (fileVersion.MinorRevision < webRevisionVersion)
							{
								isSTResultReady = true;
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				ProjectData.SetProjectError(ex);
				ProjectData.ClearProjectError();
			}
			finally
			{
				// The reader and response stream are closed in finally whether parsing succeeded
				// or not.
				objReader?.Close();
				responseStreamST4Webpage0?.Close();
			}
			return isSTResultReady;
		}
	}
}
