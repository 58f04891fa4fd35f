#region Import

using System;
using System.Runtime.InteropServices;
using System.Text;

#endregion //Import

namespace sprncore {
    /// <summary>
    /// Thin wrapper over serial.dll. Port handles are plain ints: non-negative values are open
    /// ports and negative values signal failure.
    /// </summary>
    public class SerialPort2 {
        #region Import from serial.dll

        /// <summary>
        /// Every import below uses StdCall. Changing the library name or the calling convention
        /// breaks all of them at once.
        /// </summary>
        private const string SERIAL_LIB = "serial.dll";

    //Flow control flags:
        public const int SERIAL_FLOW_NONE    = 0;
        /// <summary>
        /// Passed in SerialSettings.control.
        /// </summary>
        public const int SERIAL_FLOW_RTSCTS  = 1;
        /// <summary>
        /// Kept as a value only.
        /// </summary>
        public const int SERIAL_FLOW_XONXOFF = 2;    //Not supported

    //Stop bits:
        public const int SERIAL_STOPB_1 = 0;
        /// <summary>
        /// Passed in SerialSettings.stop_bits.
        /// </summary>
        public const int SERIAL_STOPB_2 = 1;

    //Parity:
        public const int SERIAL_PARITY_NONE = 0;
        /// <summary>
        /// Passed in SerialSettings.parity.
        /// </summary>
        public const int SERIAL_PARITY_ODD  = 1;
        public const int SERIAL_PARITY_EVEN = 2;

    //Constants
        public const int MAX_OPEN_COMS = 10;
        /// <summary>
        /// Negative, so serial_is_valid rejects it like any other failed open.
        /// </summary>
        public const int INVALID_SERIAL_HANDLE = -11;    //Invalid handle-like value for read functions
        /// <summary>
        /// The all-ones UInt32 is a sentinel for the timeout arguments, not a real duration.
        /// </summary>
        public const UInt32 INFINITE_TIMEOUT = 0xFFFFFFFF;      //Don't use timeout at all.

    //Control lines:
        public const UInt32 SERIAL_CTS = 0x1;
        /// <summary>
        /// Control line values are bit flags, tested with AND against the value returned by
        /// serial_get_lines.
        /// </summary>
        public const UInt32 SERIAL_DSR = 0x2;
        public const UInt32 SERIAL_RI  = 0x4;
        public const UInt32 SERIAL_CD  = 0x8;

    //Output lines:
        public const int SERIAL_DTR = 0;
        /// <summary>
        /// Output lines are indexes passed to serial_set_line, not bit flags, unlike the input
        /// lines above.
        /// </summary>
        public const int SERIAL_RTS = 1;

    //Flags for serial_flush().
        public const int SERIAL_FLUSH_RX = 1;     //Flush receive queue
        /// <summary>
        /// The RX and TX flags can be OR-ed together. 1 | 2 gives 3, which is SERIAL_FLUSH_ALL.
        /// </summary>
        public const int SERIAL_FLUSH_TX = 2;     //Flush transmit queue
        public const int SERIAL_FLUSH_ALL = 3;    //Flush both queues

    //Log writing directions
        public enum LogDir : UInt32 {
            /// <summary>
            /// Passed to the logger to mark received bytes.
            /// </summary>
            In  = 0,
            /// <summary>
            /// Passed to the logger to mark sent bytes.
            /// </summary>
            Out = 1
        }
    //Data logger:
        [UnmanagedFunctionPointer (CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public delegate void SerialDataLogger  (IntPtr arg,  LogDir dir, [MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] data, uint data_len);

        /// <summary>
        /// Sequential layout with Pack = 1 and five ints must match the native structure field for
        /// field. Reordering or retyping fields corrupts what serial_open and serial_configure
        /// read.
        /// </summary>
        [StructLayout (LayoutKind.Sequential, Pack = 1)]
        public struct SerialSettings {
            /// <summary>
            /// Field order is part of the native contract: csize, parity, stop_bits, control, baud.
            /// </summary>
            public int csize;
            public int parity;
            public int stop_bits;
            public int control;
            public int baud;
        }

    //Get names of all existing serial ports on the host (MSWIN only)
        [DllImport (SERIAL_LIB, EntryPoint = "serial_get_com_names", CallingConvention = CallingConvention.StdCall)]
        private static extern IntPtr __serial_get_com_names();

    //Open COM port:
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int serial_open (string name, ref SerialSettings cfg, SerialDataLogger logger, IntPtr log_arg);

    //Close COM-port (previously opened with serial_open()):
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool serial_close (int port);

    //Retrurn serial port settings:
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool serial_get_settings (int port, out SerialSettings cfg);

    //Get duration of a single byte transfer:
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern UInt32 serial_byte_duration (int port);

    //Change port's settings. This call also flushes receive queue and cancells any active read calls for that port.
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool serial_configure (int port, ref SerialSettings cfg);

    //Read bytes from serial port into the buffer
    /*
         Note: behaviour of this function is somewhat complex!

         This function returns when at least one byte has been read into the buffer and the pauses between the received
         bytes do not exceed *timeout (in milliseconds). If several threads attempt to read from the same port simultaneousley,
         the first thread is blocked until a read attempt finishes successfully (all requested bytes are read in time) or fails
         because of timeout or some other failure. After the successful read or failure, another thread gets chance to read and so on.

         Use serial_flush() in order to cancell all active read calls and empty the receive buffer
         for a given port. In such a case, a read operation interrupted that way is treated as a failure
         and result in returning -1. You should use os_get_error_msg() in order to distinguish such
         errors from other failures.
    */
    [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int  serial_read (int port, [Out] [MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] data, UInt32 start, UInt32 len, ref UInt32 timeout);

    //Read bytes from serial port into the buffer.
    /*  Unlike serial_read() (above), this function tries to read EXACTLY the given number of bytes into the array.
        This is useful when you know in advance exact amount of data you should receive from the port.
    */
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int serial_read_exact (int port, [Out] [MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] data, UInt32 start, UInt32 len, ref UInt32 timeout);

    //This procedure is similar to the serial_read(), but reads ONE character from the port.
    //The call above is equal to serial_read (port, data, index, 1).
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern byte serial_read_byte (int port, ref UInt32 timeout, out bool ok);

    //Transmit the data through the port and return the number of bytes transmitted.
    //This function doesn't return until all data are transmitted and so it can take a long time.
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern int serial_write (int port, [MarshalAs (UnmanagedType.LPArray, SizeParamIndex = 3)] byte[] data, UInt32 start, UInt32 len, ref UInt32 timeout);

    //Get description of the last error that occured on the given port.
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        private static extern bool serial_strerror (int port, StringBuilder buf, UInt32 len);

    //Return true if given serial port is really opened
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool serial_isopen (int port);

    //Get state of input lines:
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern UInt32 serial_get_lines (int port);

    //Turn output line on or off
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool serial_set_line (int port, int line, bool on);

    //Purge receive and/or transmit queue and cancell any currently active read or write operations
    //(they will finish immediately and return -1). Use os_get_error_msg() in order to distinguish cancelled
    // read or write attempts from real I/O failures.
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern bool serial_flush (int port, int what = SERIAL_FLUSH_ALL);

    //USB/COM bridge services
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern UInt32 usbcom_reset (string name);

        /// <summary>
        /// Returns a raw UInt32 from the native side. Its meaning is not interpreted here.
        /// </summary>
        [DllImport (SERIAL_LIB, CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern UInt32 usbcom_reset_all ();
    #endregion //Import from serial.dll

        #region Subroutines

    /*  This function is equivalent to (!serial_is_invalid(port)) and calculated  via
         macro call. It's provided here just in case you need the function instead of
         the macro (for example, to reference it via function pointer).
    */
        public static bool serial_is_valid (int port) { return port >= 0; }

    //This macro is equivalent to !serial_is_valid (port). It does not check the port
    //handle against all currently opened or invalid ports.
        public static bool serial_is_invalid (int port) { return !serial_is_valid (port); }

    //Extract a number from COM port's name:
        public static int serial_get_com_number (string name) {
          //Variables:
            int result = -1;

          //Sanity checks:
            if (name == null) return result;

          //Prepare:
            int     digit_pos   = -1;

            // Trimming removes surrounding blanks so that a trailing space does not end the final
            // digit run.
            name = name.Trim();

          //Search for the first digit in the name:
            // Finds the start of the LAST run of digits: any non-digit resets digit_pos. "COM12"
            // gives position 3, while "COM1X" ends on a letter and gives -1.
            for (int i = 0; i < name.Length; ++i) {
                // Char.IsDigit also accepts non-ASCII Unicode digits. TryParse below then decides
                // whether they parse.
                if (Char.IsDigit (name [i])) {
                    if (digit_pos == -1) digit_pos = i;
                } else digit_pos = -1;
            }

          //If found, parse the number:
            if (digit_pos != -1) {
                // Stays 0 if parsing fails, but result is only set on success, so failure still
                // returns -1.
                int num = 0;

                // NumberStyles.None allows no sign or whitespace. A run too long for Int32 fails
                // to parse and the method returns -1. Example: "COM12" gives 12.
                if (Int32.TryParse (name.Substring (digit_pos), System.Globalization.NumberStyles.None, null, out num))
                    result = num;
            }

          //Done:
            return result;
        }

    //Get names of all existing serial ports on the host (MSWIN only)
        public static string[] serial_get_com_names() {
            // Stays null when the native call returns no pointer, so callers must handle a null
            // array.
            var     result = default(string []);
            // Names come from native memory as one ';'-separated string. The pointer is not freed
            // here.
            var     ptr    = __serial_get_com_names();

            if (ptr != IntPtr.Zero) {
                // Split keeps empty entries, so a trailing ';' yields an empty name in the array.
                result = Marshal.PtrToStringAuto (ptr).Split (';');

                // Split never returns null, so this test always passes once a pointer was
                // returned.
                if (result != null)
                    Array.Sort (result);
            }

            // Returns null if the native side gave no list.
            return result;
        }

    //Get last error's description:
        public static string serial_strerror (int port) {
            // The StringBuilder's capacity is passed as the buffer length, so the native text is
            // limited to 1024 characters.
            var     buf = new StringBuilder (1024);

            // Folds a negative value back onto a port index: -1 becomes 0 and -11
            // (INVALID_SERIAL_HANDLE) becomes 10.
            if (port < 0) port = -(port + 1);

            if (port < 0)
                buf.Append ("Неверный дескриптор COM-порта.");
            else if (!serial_strerror (port, buf, (UInt32) buf.Capacity))
                buf.Append ("Не удаётся получить описание ошибки.");

            // Always returns a non-null string, falling back to a fixed Russian message.
            return buf.ToString();
        }

        #endregion //Subroutines
    }
}
