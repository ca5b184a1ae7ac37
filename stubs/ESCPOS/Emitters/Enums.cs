// Stand-in for the ESCPOS receipt-printing package, which no registry serves: the enums that
// TerminalData (Helper/LogHelper.cs) names. Each value is the ESC/POS parameter it selects.
using System;

namespace ESCPOS.Emitters
{
    /// <summary>Bits of the ESC ! (select print mode) parameter.</summary>
    [Flags]
    public enum PrintStyle
    {
        None = 0x00,
        FontB = 0x01,
        Bold = 0x08,
        Underline = 0x80
    }

    /// <summary>Parameter of GS H (position of the human-readable text of a barcode).</summary>
    public enum BarLabelPrintPosition
    {
        Below = 2
    }

    /// <summary>Symbology number m of GS k, function B form (m 65-73).</summary>
    public enum BarcodeType
    {
        CODE39 = 69
    }
}
