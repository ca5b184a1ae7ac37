// Stand-in for the ESCPOS receipt-printing package, which no registry serves: writes the commands
// into a stream that the caller owns (Helper/TerminalPrinting.cs hands a MemoryStream to RawPrint
// inside the using block), so each Write is synchronous and Dispose leaves the stream open.
using System;
using System.IO;

namespace ESCPOS
{
    public class StreamPrinter : IDisposable
    {
        private readonly Stream _stream;

        public StreamPrinter(Stream stream)
        {
            _stream = stream;
        }

        public void Write(byte[] bytes)
        {
            _stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            _stream.Flush();
        }
    }
}
