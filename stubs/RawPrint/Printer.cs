// Stand-in for the RawPrint package, which no registry serves: one raw (data type "RAW") job to the
// named Windows print queue through winspool.drv, with the whole stream from its start.
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace RawPrint
{
    public class Printer : IPrinter
    {
        private const int JOB_CONTROL_PAUSE = 1;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private class DOC_INFO_1
        {
            public string pDocName;
            public string pOutputFile;
            public string pDatatype;
        }

        [DllImport("winspool.drv", EntryPoint = "OpenPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", EntryPoint = "StartDocPrinterW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern int StartDocPrinter(IntPtr hPrinter, int level, [In] DOC_INFO_1 pDocInfo);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.drv", SetLastError = true)]
        private static extern bool WritePrinter(IntPtr hPrinter, byte[] pBuf, int cbBuf, out int pcWritten);

        [DllImport("winspool.drv", EntryPoint = "SetJobW", CharSet = CharSet.Unicode, SetLastError = true)]
        private static extern bool SetJob(IntPtr hPrinter, int jobId, int level, IntPtr pJob, int command);

        /// <summary>
        /// The stream is read from position 0 whatever its position on entry. With paused set the
        /// job waits in the queue until it is resumed there.
        /// </summary>
        public void PrintRawStream(string printerName, Stream stream, string documentName, bool paused)
        {
            stream.Seek(0, SeekOrigin.Begin);
            if (!OpenPrinter(printerName, out IntPtr hPrinter, IntPtr.Zero))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }
            try
            {
                DOC_INFO_1 di = new DOC_INFO_1 { pDocName = documentName, pDatatype = "RAW" };
                int jobId = StartDocPrinter(hPrinter, 1, di);
                if (jobId == 0)
                {
                    throw new Win32Exception(Marshal.GetLastWin32Error());
                }
                try
                {
                    if (paused && !SetJob(hPrinter, jobId, 0, IntPtr.Zero, JOB_CONTROL_PAUSE))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    if (!StartPagePrinter(hPrinter))
                    {
                        throw new Win32Exception(Marshal.GetLastWin32Error());
                    }
                    byte[] buffer = new byte[65536];
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        if (!WritePrinter(hPrinter, buffer, read, out int written) || written != read)
                        {
                            throw new Win32Exception(Marshal.GetLastWin32Error());
                        }
                    }
                    EndPagePrinter(hPrinter);
                }
                finally
                {
                    EndDocPrinter(hPrinter);
                }
            }
            finally
            {
                ClosePrinter(hPrinter);
            }
        }
    }
}
