// Stand-in for the ESCPOS receipt-printing package, which no registry serves: the command
// emitter interface, with only the commands that Helper/TerminalPrinting.cs and TerminalData
// (Helper/LogHelper.cs) call. Every command returns the bytes to send to the printer.
namespace ESCPOS.Emitters
{
    public interface ICommandEmitter
    {
        byte[] Initialize();
        byte[] Enable();
        byte[] EnableAutomaticStatusBack();
        byte[] LeftAlign();
        byte[] CenterAlign();
        byte[] SetStyles(PrintStyle style);
        byte[] Print(string text);
        byte[] PrintLine();
        byte[] PrintLine(string text);
        byte[] FeedLines(int lines);
        byte[] FullCut();
        byte[] FullCutAfterFeed(int lines);
        byte[] OpenDrawer();
        byte[] SetBarcodeHeightInDots(int dots);
        byte[] SetBarLabelPosition(BarLabelPrintPosition position);
        byte[] PrintBarcode(BarcodeType type, string data);
        byte[] PrintImage(byte[] image);
    }
}
