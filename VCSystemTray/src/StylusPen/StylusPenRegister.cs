/*
 * Registers a window for raw pen input from the digitizer and reads raw input messages to get a
 * pen pressure value. The interop structs mirror the Win32 raw input layouts. RegisterMsg must
 * first be called with a window handle; the lParam of that window's raw input messages is then
 * passed to IsPenMsg. Registration only happens on 64-bit Windows at version 6.2 or later.
 * IsPenMsg copies the input, checks its header type, and asks an external native library for the
 * pressure.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;

namespace VCSystemTray.StylusPen
{
    public class StylusPenRegister
    {
        #region Parameter
        /// <summary>
        /// Two 16-bit halves laid over the 32-bit Buttons field in RAWMOUSE, so the same four bytes
        /// read as one value or as flags plus data.
        /// </summary>
        internal struct MOUSEBUTTON
        {
            [MarshalAs(UnmanagedType.U2)]
            public ushort ButtonFlags;
            [MarshalAs(UnmanagedType.U2)]
            public ushort ButtonData;
        }



        /// <summary>
        /// Explicit offsets let Buttons and MouseButton share bytes 4 to 7, leaving bytes 2 and 3
        /// as padding after Flags.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct RAWMOUSE
        {
            /// <summary>
            /// unsigned short for the indicator flags.
            /// </summary>
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Flags;

            /// <summary>
            /// Unsigned long for the mouse action.
            /// </summary>
            [FieldOffset(4)]
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Buttons;

            /// <summary>
            /// Button flags and button data.
            /// </summary>
            [FieldOffset(4)]
            public MOUSEBUTTON MouseButton;

            /// <summary>
            /// Raw state of the mouse buttons.
            /// </summary>
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 RawButtons;

            /// <summary>
            /// signed long for the horizontal position or change since the last reading.
            /// </summary>
            [FieldOffset(12)]
            public Int32 LastX;

            /// <summary>
            /// Signed vertical position or change, read the same way as LastX.
            /// </summary>
            [FieldOffset(16)]
            public Int32 LastY;

            /// <summary>
            /// unsigned long for the device-specific additional information for the event.
            /// </summary>
            [FieldOffset(20)]
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ExtraInformation;
        }



        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWKEYBOARD
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 MakeCode;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Flags;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Reserved;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Key;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 Message;
            [MarshalAs(UnmanagedType.U4)]
            public UInt32 ExtraInformation;
        }



        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWHID
        {
            [MarshalAs(UnmanagedType.U4)]
            public int SizHid;
            [MarshalAs(UnmanagedType.U4)]
            public int Count;
            public IntPtr Data;
        }



        /// <summary>
        /// Header and device data share one buffer; Mouse and Keyboard overlap at offset 16, so
        /// only the member matching Header.Type holds meaningful values.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct RAWINPUT
        {
            [FieldOffset(0)]
            public RAWINPUTHEADER Header;
            [FieldOffset(16)]
            public RAWMOUSE Mouse;
            [FieldOffset(16)]
            public RAWKEYBOARD Keyboard;
            [FieldOffset(24)]
            public RAWHID Hid;

        }



        /// <summary>
        /// One entry per device class: usage page and usage pick the device, Flags sets delivery
        /// options, and Target is the window that receives the messages.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTDEVICE
        {
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 UsagePage;
            [MarshalAs(UnmanagedType.U2)]
            public UInt16 Usage;
            [MarshalAs(UnmanagedType.U4)]
            public Int32 Flags;
            public IntPtr Target;
        }



        /// <summary>
        /// Read back from the raw input buffer; Type tells which RAWINPUT member is filled.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct RAWINPUTHEADER
        {
            [MarshalAs(UnmanagedType.U4)]
            public int Type;
            [MarshalAs(UnmanagedType.U4)]
            public int Size;
            public IntPtr Device;
            [MarshalAs(UnmanagedType.U4)]
            public int Param;
        }

        #endregion

        #region Method
        [DllImport("User32.dll")]
        static extern bool RegisterRawInputDevices(RAWINPUTDEVICE[] pRawInputDevice, uint uiNumDevices, uint cbSize);
        [DllImport("User32.dll")]
        internal static extern int GetRawInputData(IntPtr hRawInput, uint command, IntPtr pData, ref uint size, uint sizeHeader);

        /// <summary>
        /// Returns true only when the OS check passes and registration succeeds; on older or 32-bit
        /// systems nothing is registered and the result is false.
        /// </summary>
        public bool RegisterMsg(IntPtr hwnd)
        {
            bool retVal = false;

            if (IsOSWin864bit())
            {
                RAWINPUTDEVICE[] rawInputDevice = new RAWINPUTDEVICE[1];
                rawInputDevice[0].UsagePage = 0x0D; // Digitizer
                rawInputDevice[0].Usage = 0x02;     // Pen
                rawInputDevice[0].Flags = 0x100;    // RIDEV_INPUTSINK
                rawInputDevice[0].Target = hwnd;

                // The element size lets the system check that the struct layout matches the one it
                // expects.
                uint uiSize = Convert.ToUInt32(Marshal.SizeOf(rawInputDevice[0]));
                bool isRegister = RegisterRawInputDevices(rawInputDevice, Convert.ToUInt32(rawInputDevice.Length), uiSize);

                if (isRegister == true)
                {
                    retVal = true;
                }
                else
                {
                    int errorCode = Marshal.GetLastWin32Error();
                }
            }
            return retVal;
        }

        /// <summary>
        /// Loaded from a fixed path on first call; if the file is missing the call throws, and
        /// IsPenMsg turns that into a false result.
        /// </summary>
        [DllImport(@"C:\Program Files\Sony\VAIO Care\PenPressValueDetect.dll", CallingConvention = CallingConvention.Cdecl)]
        static extern int fnGetPenPressValue(IntPtr hwHandle, ref UInt64 pressValue);

        /// <summary>
        /// Returns true only for HID raw input where the pressure call completes; getPressValue
        /// receives the native return code and pressValue the pressure.
        /// </summary>
        public bool IsPenMsg(IntPtr lParam, ref int getPressValue, ref UInt64 pressValue)
        {
            bool retVal = false;

            try
            {
                uint uiSize = 0;
                uint size = 0;
                // Passed on both calls so the system can check the header size the caller uses.
                uint sizeHeader = (uint)Marshal.SizeOf(new RAWINPUTHEADER());

                // get raw input data
                if (lParam != IntPtr.Zero) 
                {
                    // get raw input buffer size
                    int ret = GetRawInputData(lParam, 0x10000003, IntPtr.Zero, ref uiSize, sizeHeader);

                    // get raw input
                    if (ret == 0)
                    {
                        // The earlier call with no buffer only filled uiSize with the bytes
                        // needed, so this buffer is sized exactly for the input.
                        IntPtr lpb = Marshal.AllocHGlobal((int)uiSize);

                        // Uses the RID_INPUT command again, now with a buffer; the return value is
                        // the number of bytes copied.
                        size = (uint)GetRawInputData(lParam, 0x10000003, lpb, ref uiSize, sizeHeader);
                        // Only a complete copy matching the requested size is parsed.
                        if (size == uiSize)
                        {
                            RAWINPUT rawInput = new RAWINPUT();
                            if (lpb != IntPtr.Zero)
                            {
                                rawInput = (RAWINPUT)Marshal.PtrToStructure(lpb, typeof(RAWINPUT));
                            }
                            // Type 2 is raw HID input, which is how the registered pen arrives;
                            // mouse and keyboard input are ignored.
                            if (rawInput.Header.Type == 2)
                            {
                                try
                                {
                                    // The native function gets the original raw input handle, not
                                    // the copied buffer.
                                    getPressValue = fnGetPenPressValue(lParam, ref pressValue);
                                }
                                catch
                                {
                                    // Frees the buffer before rethrowing because the normal free
                                    // below is skipped; the outer catch then returns false.
                                    Marshal.FreeHGlobal(lpb);
                                    throw;
                                }
                                retVal = true;
                            }
                            else
                            {
                                string format = "WndProc::GetRawInputData (2) received {0} bytes while expected {1} bytes";
                                string.Format(format, size, uiSize);
                            }


                            if (IntPtr.Zero != lpb)
                            {
                                Marshal.FreeHGlobal(lpb);
                            }
                        }
                        else
                        {
                            string format = "WndProc::GetRawInputData (1) returned non zero value ({0})";
                            string.Format(format, ret);
                        }
                    }
                }
            }
            catch
            {
                // Any failure, including a missing or failing native library, ends in false.
                retVal = false;
            }
            return retVal; 
        }
        #endregion

        #region IsOSWin864bit
        /// <summary>
        /// Is the os Windows 8 or later and 64bit
        /// </summary>
        private bool IsOSWin864bit()
        {
            bool retVal = false;

            try
            {

                Version sysVersion = Environment.OSVersion.Version;

                Version win812Version = new Version("6.2");


                // Requires version 6.2 or higher on a 64-bit OS; 6.1, or any 32-bit system, gives
                // false, and an exception also leaves false.
                if (sysVersion >= win812Version && Environment.Is64BitOperatingSystem)
                {
                    retVal = true;
                }

            }
            catch (Exception)
            {
            }

            return retVal;
        }
        #endregion
    }
}
