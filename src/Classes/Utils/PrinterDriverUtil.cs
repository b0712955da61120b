/*
 * Sends raw bytes to a Windows printer through the spooler functions in winspool.drv.
 * SendFileToPrinter decodes a Base64 payload, copies it into unmanaged memory and passes the
 * pointer to SendBytesToPrinter. That method opens the printer, starts a RAW document and a page,
 * and writes the bytes. It then ends the page and the document and closes the printer, in reverse
 * order. The classes mirror the ANSI spooler records so the marshaller can lay them out for the
 * native calls.
 */
using System;
using System.Drawing.Printing;
using System.Runtime.InteropServices;

namespace AIOTV2.Classes.Utils
{
    public class PrinterDriverUtil
    {
        // Structure and API declarations:
        [StructLayout(LayoutKind.Sequential)]
        private class PRINTER_INFO_2
        {
            /// <summary>
            /// Sequential layout marshals fields in declaration order, so order and types must
            /// match the native PRINTER_INFO_2 record; strings travel as ANSI char pointers.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pServerName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrinterName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pShareName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPortName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDriverName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pComment;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pLocation;
            /// <summary>
            /// Pointer members stay IntPtr and are not marshalled into managed objects.
            /// </summary>
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pSepFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDatatype;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public Int32 Attributes;
            public Int32 Priority;
            public Int32 DefaultPriority;
            public Int32 StartTime;
            public Int32 UntilTime;
            public Int32 Status;
            public Int32 cJobs;
            public Int32 AveragePPM;

        }

        /// <summary>
        /// Matches DOC_INFO_1, the record StartDocPrinter expects at level 1. pOutputFile left null
        /// sends output to the printer's port, not a file.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public class DOCINFOA
        {
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        #region DLLImports
        /// <summary>
        /// With a buffer too small, GetPrinter returns false and dwNeeded reports the size
        /// required, so callers query the size first and call again.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(
            IntPtr hPrinter,
            Int32 dwLevel,
            IntPtr pPrinter,
            Int32 dwBuf,
            out Int32 dwNeeded);

        /// <summary>
        /// SetLastError = true on these imports lets Marshal.GetLastWin32Error read the failure
        /// code after a false return.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean OpenPrinter(
            [MarshalAs(UnmanagedType.LPStr)] string szPrinter,
            ref IntPtr hPrinter,
            IntPtr pd);


        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean ClosePrinter(
            IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean StartDocPrinter(
            IntPtr hPrinter,
            Int32 level,
            [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean EndDocPrinter(
            IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean StartPagePrinter(
            IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean EndPagePrinter(
            IntPtr hPrinter);

        /// <summary>
        /// dwWritten can be lower than dwCount; success here reflects only the call's return value.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        public static extern Boolean WritePrinter(
            IntPtr hPrinter,
            IntPtr pBytes,
            Int32 dwCount,
            out Int32 dwWritten);
        #endregion

        #region FunctionToSendFileToPrinter
        private static IntPtr hPrinter = new IntPtr(0);

        public static bool SendBytesToPrinter(string fontFile, string szPrinterName, IntPtr pBytes, Int32 dwCount)
        {
            Int32 dwError = 0, dwWritten = 0;
            IntPtr hPrinter = new IntPtr(0);
            DOCINFOA di = new DOCINFOA();
            // Each step is nested in the one before, so only steps that succeeded are ended or
            // closed.
            bool bSuccess = false; // Assume failure unless you specifically succeed.

            di.pDocName = fontFile;
            // RAW tells the spooler to pass the bytes to the printer unchanged, with no driver
            // rendering; pDocName is the job name shown in the queue.
            di.pDataType = "RAW";

            // Open the printer.
            if (OpenPrinter(szPrinterName.Normalize(), ref hPrinter, IntPtr.Zero))
            {
                // Start a document.
                if (StartDocPrinter(hPrinter, 1, di))
                {
                    // Start a page.
                    if (StartPagePrinter(hPrinter))
                    {
                        // Write your bytes.
                        bSuccess = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                        // The page and the document are ended whether or not the write succeeded.
                        EndPagePrinter(hPrinter);
                    }
                    EndDocPrinter(hPrinter);
                }
                ClosePrinter(hPrinter);
            }
            // If you did not succeed, GetLastError may give you a clue as to why.
            if (bSuccess == false)
            {
                dwError = Marshal.GetLastWin32Error();
            }
            // True only when open, start document, start page and the write all succeeded; the end
            // and close results are ignored.
            return bSuccess;
        }


        public static bool SendFileToPrinter(string szPrinterName, string szFileName, string fileContent)
        {
            // Invalid Base64 throws FormatException here, before any unmanaged memory is
            // allocated.
            byte[] bytes = Convert.FromBase64String(fileContent);

            Boolean bSuccess = false;


            IntPtr pUnmanagedBytes = new IntPtr(0);
            int nLength = Convert.ToInt32(bytes.Length);
            // Allocate some unmanaged memory for those bytes.
            pUnmanagedBytes = Marshal.AllocCoTaskMem(nLength);
            // Copy the managed byte array into the unmanaged array.
            Marshal.Copy(bytes, 0, pUnmanagedBytes, nLength);
            // Send the unmanaged bytes to the printer.
            bSuccess = SendBytesToPrinter(szFileName, szPrinterName, pUnmanagedBytes, nLength);
            // Free the unmanaged memory that you allocated earlier.
            Marshal.FreeCoTaskMem(pUnmanagedBytes);
            return bSuccess;
        }
        #endregion
    }
}
