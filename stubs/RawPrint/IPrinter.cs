// Stand-in for the RawPrint package, which no registry serves: sends bytes unchanged to a Windows
// print queue, as Helper/TerminalPrinting.cs does for USB receipt printers.
using System.IO;

namespace RawPrint
{
    public interface IPrinter
    {
        void PrintRawStream(string printerName, Stream stream, string documentName, bool paused);
    }
}
