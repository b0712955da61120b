using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace AIOTV2.Classes.Utils
{
    /// <summary>
    /// The print queues installed on this machine, as the print spooler lists them.
    /// </summary>
    public class Win32_Printer
    {
        private const int PRINTER_ENUM_LOCAL = 0x00000002;
        private const int PRINTER_ENUM_CONNECTIONS = 0x00000004;

        public string DeviceID { get; set; }
        public string DriverName { get; set; }

        /// <summary>
        /// The field order and sizes follow the Win32 PRINTER_INFO_2 layout; the string pointers
        /// point into the enumeration buffer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct PRINTER_INFO_2
        {
            public IntPtr pServerName;
            public IntPtr pPrinterName;
            public IntPtr pShareName;
            public IntPtr pPortName;
            public IntPtr pDriverName;
            public IntPtr pComment;
            public IntPtr pLocation;
            public IntPtr pDevMode;
            public IntPtr pSepFile;
            public IntPtr pPrintProcessor;
            public IntPtr pDatatype;
            public IntPtr pParameters;
            public IntPtr pSecurityDescriptor;
            public int Attributes;
            public int Priority;
            public int DefaultPriority;
            public int StartTime;
            public int UntilTime;
            public int Status;
            public int cJobs;
            public int AveragePPM;
        }

        /// <summary>
        /// The ANSI entry point, so names are read with PtrToStringAnsi and characters outside the
        /// system code page can be lost.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "EnumPrintersA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true)]
        private static extern bool EnumPrinters(int flags, string name, int level, IntPtr pPrinterEnum, int cbBuf, out int pcbNeeded, out int pcReturned);

        public static List<Win32_Printer> GetList()
        {
            int flags = PRINTER_ENUM_LOCAL | PRINTER_ENUM_CONNECTIONS;
            // This call has no buffer and only reports the size needed; its false result is
            // expected and ignored.
            EnumPrinters(flags, null, 2, IntPtr.Zero, 0, out int needed, out _);
            var printers = new List<Win32_Printer>();
            if (needed == 0)
            {
                return printers;
            }
            IntPtr buffer = Marshal.AllocHGlobal(needed);
            try
            {
                // If printers are added between the two calls, the buffer can be too small and
                // this throws with the Win32 error.
                if (!EnumPrinters(flags, null, 2, buffer, needed, out needed, out int returned))
                {
                    throw new InvalidOperationException("EnumPrinters failed: " + Marshal.GetLastWin32Error());
                }
                int size = Marshal.SizeOf<PRINTER_INFO_2>();
                // The structs lie one after another at the buffer start, each Marshal.SizeOf bytes
                // apart.
                for (int i = 0; i < returned; i++)
                {
                    var info = Marshal.PtrToStructure<PRINTER_INFO_2>(buffer + i * size);
                    printers.Add(new Win32_Printer
                    {
                        DeviceID = Marshal.PtrToStringAnsi(info.pPrinterName),
                        DriverName = Marshal.PtrToStringAnsi(info.pDriverName),
                    });
                }
            }
            finally
            {
                // Freed only after every name has been copied out, since the pointers refer into
                // this buffer.
                Marshal.FreeHGlobal(buffer);
            }
            return printers;
        }
    }
}
