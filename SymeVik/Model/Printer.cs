using ServiceStack.DataAnnotations;

namespace SymeVik.Model
{
    #region Receipt Printer
    /// <summary>
    /// An ESC/POS receipt printer; terminals point at it through Terminal.PrinterId.
    /// </summary>
    public class ReceiptPrinter
    {
        [PrimaryKey]
        [AutoIncrement]
        public int ReceiptPrinterId { get; set; }

        [Default(1)]
        public int StoreId { get; set; }

        [Default(typeof(bool), "1")]
        public bool Enabled { get; set; }

        [Default(typeof(PrinterConnectType), "2")]
        public PrinterConnectType ConnectType { get; set; }

        [Default(typeof(PaperWidth), "2")]
        public PaperWidth PaperWidth { get; set; }

        /// <summary>
        /// Serial port name, e.g. COM1 (ConnectType Serial).
        /// </summary>
        [StringLength(20)]
        [Default("")]
        public string SerialPort { get; set; }

        /// <summary>
        /// Address and port of a network printer (ConnectType Ethernet or WiFi).
        /// </summary>
        [StringLength(50)]
        [Default("")]
        public string LanIP { get; set; }

        [Default(9100)]
        public int LanPort { get; set; }

        /// <summary>
        /// Windows print queue name (ConnectType USB).
        /// </summary>
        [StringLength(255)]
        [Default("")]
        public string DeviceName { get; set; }

        [Default(typeof(bool), "0")]
        public bool ConnectCashDrawer { get; set; }

        public ReceiptPrinter()
        {
            // The sales screen and the terminal form only use enabled printers.
            Enabled = true;
            ConnectType = PrinterConnectType.USB;
            PaperWidth = PaperWidth.mm80;
            LanPort = 9100;
        }
    }
    #endregion

    #region Label Printer
    /// <summary>
    /// A Windows printer for labels; LabelWidth and LabelHeight are millimetres, Resolution is the
    /// dots per inch passed to Common.CentimeterToPixel, and Template is the prefix of the label
    /// templates in Resources/LabelTemplate (e.g. "Default" for DefaultShipping.xaml).
    /// </summary>
    public class LabelPrinter
    {
        [PrimaryKey]
        [AutoIncrement]
        public int LabelPrinterId { get; set; }

        [Default(1)]
        public int StoreId { get; set; }

        [Default(typeof(bool), "1")]
        public bool Enabled { get; set; }

        [Default(typeof(PrinterLabelType), "1")]
        public PrinterLabelType LabelType { get; set; }

        [StringLength(255)]
        [Default("")]
        public string DeviceName { get; set; }

        [Default(0)]
        public double LabelWidth { get; set; }

        [Default(0)]
        public double LabelHeight { get; set; }

        [Default(96)]
        public int Resolution { get; set; }

        [StringLength(50)]
        [Default("Default")]
        public string Template { get; set; }

        public LabelPrinter()
        {
            Enabled = true;
            LabelType = PrinterLabelType.Item;
            Resolution = 96;
            Template = "Default";
        }
    }
    #endregion
}
