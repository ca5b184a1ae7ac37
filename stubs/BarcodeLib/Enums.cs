// Stand-in for the BarcodeLib package, which no registry serves: the enums that
// ViewModels/BarcodeMakerViewModel.cs, Helper/ImageHelper.cs and Helper/LabelPrinting.cs name.
// The barcode maker lists every TYPE value, so TYPE holds the linear symbologies that ZXing.Net
// draws; UNSPECIFIED means none is chosen yet.
namespace BarcodeLib
{
    public enum TYPE
    {
        UNSPECIFIED,
        UPCA,
        UPCE,
        EAN13,
        EAN8,
        CODE39,
        CODE93,
        CODE128,
        CODABAR,
        ITF
    }

    /// <summary>Where the bars sit across the picture when they are narrower than it.</summary>
    public enum AlignmentPositions
    {
        CENTER,
        LEFT,
        RIGHT
    }

    /// <summary>Where the label text sits when IncludeLabel is set.</summary>
    public enum LabelPositions
    {
        BOTTOMCENTER,
        BOTTOMLEFT,
        BOTTOMRIGHT,
        TOPCENTER,
        TOPLEFT,
        TOPRIGHT
    }
}
