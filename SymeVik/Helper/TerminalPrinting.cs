/*
 * Builds ESC/POS command bytes for sale and return receipts and sends them to a receipt printer
 * over a serial port, a network socket, or the Windows spooler for USB devices. Each receipt
 * method picks the transport from the printer's connection type and writes initialize and enable
 * commands. It then asks a TerminalData built with the stored culture to lay out the receipt, once
 * for the store copy and again, with the extra flag set, for the customer copy. Each copy is
 * followed by a feed and a full cut, and a drawer-open command comes last when requested. Serial
 * and network output is gathered into one buffer and sent in a single write, while USB output is
 * buffered in memory and handed to the spooler as one raw job.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BarcodeLib;
using ESCPOS;
using ESCPOS.Emitters;
using ESCPOS.Utilities;
using RawPrint;
using SymeVik.Model;
using System.Windows.Forms;
using System.Security.Cryptography;
using SymeVik.Helper;
using System.Linq.Expressions;

namespace SymeVik.Helper
{
    public class TerminalPrinting
    {
        /// <summary>
        /// Culture string set once by the constructor and handed to each TerminalData the receipt
        /// methods create.
        /// </summary>
        private string _culture;
        public TerminalPrinting(string culture)
        {
            _culture = culture;
        }
        /// <summary>
        /// Prints the store copy, the customer copy or both, as printingType selects, then
        /// optionally opens the drawer; a connection type matching none of the branches sends
        /// nothing, and customer may be null.
        /// </summary>
        public void PrintOrderReceipt(PrintingType printingType, Store store, Order order, List<OrderItem> items, ReceiptPrinter printer, Contacts customer = null, bool openDrawer = false)
        {
            // One EPSON emitter produces every command byte array for this call.
            var e = new EPSON();
            if (printer.ConnectType == PrinterConnectType.Serial)
            {
                // The serial link is opened at 57600 baud, and the using block closes it after the
                // single write at the end.
                using (SerialPrinter p = new SerialPrinter(printer.SerialPort, 57600))
                {
                    // On this path initialize and enable also go into the list, so the port
                    // receives everything in one buffer.
                    List<byte> _b = new List<byte>();
                    _b.AddRange(e.Initialize());
                    _b.AddRange(e.Enable());

                    var _data = new TerminalData(_culture);
                    if (printingType.StoreReceipt)
                    {
                        // The same TerminalData is reused for both copies, so Init must run before
                        // each OrderReceiptPrint; the store copy is initialized without the final
                        // flag.
                        _data.OrderReceiptInit(store, order, items, customer, printer.PaperWidth);
                        _b.AddRange(_data.OrderReceiptPrint(e));

                        // Five blank lines move the printed text past the cutter before the full
                        // cut separates this copy from the next.
                        _b.AddRange(e.FeedLines(5));
                        _b.AddRange(e.FullCut());
                    }
                    if (printingType.CustomerReceipt)
                    {
                        // The trailing true re-initializes the shared TerminalData for the
                        // customer copy, replacing the store layout prepared above.
                        _data.OrderReceiptInit(store, order, items, customer, printer.PaperWidth, true);
                        _b.AddRange(_data.OrderReceiptPrint(e));

                        _b.AddRange(e.FeedLines(5));
                        _b.AddRange(e.FullCut());
                    }
                    if (openDrawer)
                    {
                        // The drawer command is placed after both cuts in the byte stream, so it
                        // runs after the receipts are printed.
                        _b.AddRange(e.OpenDrawer());
                    }
                    p.Write(_b.ToArray());
                }
            }
            else if (printer.ConnectType == PrinterConnectType.Ethernet ||
                printer.ConnectType == PrinterConnectType.WiFi)
            {
                // Network printers are reached at the configured IP and port; initialize and
                // enable are written straight to the socket before the buffered receipt bytes.
                using (NetworkPrinter p = new NetworkPrinter(printer.LanIP, printer.LanPort))
                {
                    List<byte> _b = new List<byte>();
                    p.Write(e.Initialize());
                    p.Write(e.Enable());

                    var _data = new TerminalData(_culture);
                    if (printingType.StoreReceipt)
                    {
                        _data.OrderReceiptInit(store, order, items, customer, printer.PaperWidth);
                        _b.AddRange(_data.OrderReceiptPrint(e));

                        _b.AddRange(e.FeedLines(5));
                        _b.AddRange(e.FullCut());
                    }
                    if (printingType.CustomerReceipt)
                    {
                        _data.OrderReceiptInit(store, order, items, customer, printer.PaperWidth, true);
                        _b.AddRange(_data.OrderReceiptPrint(e));

                        _b.AddRange(e.FeedLines(5));
                        _b.AddRange(e.FullCut());
                    }
                    if (openDrawer)
                    {
                        _b.AddRange(e.OpenDrawer());
                    }
                    p.Write(_b.ToArray());
                }
            }
            else if (printer.ConnectType == PrinterConnectType.USB)
            {
                // USB printers go through the Windows spooler: every command is written into this
                // memory stream first, and the whole stream is then submitted as one job.
                using (MemoryStream ms = new MemoryStream(100))
                {
                    using (StreamPrinter p = new StreamPrinter(ms))
                    {
                        p.Write(e.Initialize());
                        p.Write(e.Enable());
                        // Automatic status back is enabled on this USB path of the order method,
                        // but not on its serial or network paths.
                        p.Write(e.EnableAutomaticStatusBack());
                        
                        var _data = new TerminalData(_culture);
                        if (printingType.StoreReceipt)
                        {
                            _data.OrderReceiptInit(store, order, items, customer, printer.PaperWidth);
                            p.Write(_data.OrderReceiptPrint(e));

                            // FullCutAfterFeed(5) combines into one command the feed and cut that
                            // the serial and network paths send separately.
                            p.Write(e.FullCutAfterFeed(5));
                        }
                        if (printingType.CustomerReceipt)
                        {
                            _data.OrderReceiptInit(store, order, items, customer, printer.PaperWidth, true);
                            p.Write(_data.OrderReceiptPrint(e));

                            p.Write(e.FullCutAfterFeed(5));
                        }
                        if (openDrawer)
                        {
                            p.Write(e.OpenDrawer());
                        }
                        // Submits the buffered stream to the spooler device named in the printer
                        // settings, under the document name Receipt.
                        IPrinter iPrinter = new Printer();
                        iPrinter.PrintRawStream(printer.DeviceName, ms, "Receipt", false);
                    }
                }
            }
        }
        /// <summary>
        /// Works like PrintOrderReceipt, with the same transport choice, copy order and drawer
        /// handling, but the layout comes from ReturnReceiptInit and ReturnReceiptPrint, and each
        /// copy ends with FullCutAfterFeed(5).
        /// </summary>
        public void PrintReturnReceipt(PrintingType printingType, Store store, OrderReturn returnOrder, List<OrderItem> items, ReceiptPrinter printer, Contacts customer = null, bool openDrawer = false)
        {
            var e = new EPSON();
            if (printer.ConnectType == PrinterConnectType.Serial)
            {
                using (SerialPrinter p = new SerialPrinter(printer.SerialPort, 57600))
                {
                    List<byte> _b = new List<byte>();
                    _b.AddRange(e.Initialize());
                    _b.AddRange(e.Enable());
                    // Unlike the order method, the serial path here also enables automatic status
                    // back.
                    _b.AddRange(e.EnableAutomaticStatusBack());

                    var _data = new TerminalData(_culture);
                    if (printingType.StoreReceipt)
                    {
                        _data.ReturnReceiptInit(store, returnOrder, items, customer, printer.PaperWidth);
                        _b.AddRange(_data.ReturnReceiptPrint(e));

                        _b.AddRange(e.FullCutAfterFeed(5));
                    }
                    if (printingType.CustomerReceipt)
                    {
                        // The true flag again selects the customer copy, and re-running Init
                        // replaces the store layout so it is not printed twice.
                        _data.ReturnReceiptInit(store, returnOrder, items, customer, printer.PaperWidth, true);
                        _b.AddRange(_data.ReturnReceiptPrint(e));

                        _b.AddRange(e.FullCutAfterFeed(5));
                    }
                    if (openDrawer)
                    {
                        _b.AddRange(e.OpenDrawer());
                    }
                    p.Write(_b.ToArray());
                }
            }
            else if (printer.ConnectType == PrinterConnectType.Ethernet ||
                printer.ConnectType == PrinterConnectType.WiFi)
            {
                using (NetworkPrinter p = new NetworkPrinter(printer.LanIP, printer.LanPort))
                {
                    List<byte> _b = new List<byte>();
                    // As in the order method, only the network path writes initialize and enable
                    // outside the buffer.
                    p.Write(e.Initialize());
                    p.Write(e.Enable());

                    var _data = new TerminalData(_culture);
                    if (printingType.StoreReceipt)
                    {
                        _data.ReturnReceiptInit(store, returnOrder, items, customer, printer.PaperWidth);
                        _b.AddRange(_data.ReturnReceiptPrint(e));

                        _b.AddRange(e.FullCutAfterFeed(5));
                    }
                    if (printingType.CustomerReceipt)
                    {
                        _data.ReturnReceiptInit(store, returnOrder, items, customer, printer.PaperWidth, true);
                        _b.AddRange(_data.ReturnReceiptPrint(e));

                        _b.AddRange(e.FullCutAfterFeed(5));
                    }
                    if (openDrawer)
                    {
                        _b.AddRange(e.OpenDrawer());
                    }
                    p.Write(_b.ToArray());
                }
            }
            else if (printer.ConnectType == PrinterConnectType.USB)
            {
                using (MemoryStream ms = new MemoryStream(100))
                {
                    using (StreamPrinter p = new StreamPrinter(ms))
                    {
                        p.Write(e.Initialize());
                        p.Write(e.Enable());
                        p.Write(e.EnableAutomaticStatusBack());

                        var _data = new TerminalData(_culture);
                        if (printingType.StoreReceipt)
                        {
                            _data.ReturnReceiptInit(store, returnOrder, items, customer, printer.PaperWidth);
                            p.Write(_data.ReturnReceiptPrint(e));

                            p.Write(e.FullCutAfterFeed(5));
                        }
                        if (printingType.CustomerReceipt)
                        {
                            _data.ReturnReceiptInit(store, returnOrder, items, customer, printer.PaperWidth, true);
                            p.Write(_data.ReturnReceiptPrint(e));

                            p.Write(e.FullCutAfterFeed(5));
                        }
                        if (openDrawer)
                        {
                            p.Write(e.OpenDrawer());
                        }
                        IPrinter iPrinter = new Printer();
                        iPrinter.PrintRawStream(printer.DeviceName, ms, "Receipt", false);
                    }
                }
            }
        }
        /// <summary>
        /// Static and independent of culture: it sends only the setup commands and the drawer
        /// command, using the same transport choice as the receipt methods.
        /// </summary>
        public static void OpenDrawer(ReceiptPrinter printer)
        {
            var e = new EPSON();
            if (printer.ConnectType == PrinterConnectType.Serial)
            {
                using (SerialPrinter p = new SerialPrinter(printer.SerialPort, 57600))
                {
                    p.Write(e.Initialize());
                    p.Write(e.Enable());
                    p.Write(e.EnableAutomaticStatusBack());

                    p.Write(e.OpenDrawer());
                }
            }
            else if (printer.ConnectType == PrinterConnectType.Ethernet ||
                printer.ConnectType == PrinterConnectType.WiFi)
            {
                using (NetworkPrinter p = new NetworkPrinter(printer.LanIP, printer.LanPort))
                {
                    p.Write(e.Initialize());
                    p.Write(e.Enable());

                    p.Write(e.OpenDrawer());
                }
            }
            else if (printer.ConnectType == PrinterConnectType.USB)
            {
                using (MemoryStream ms = new MemoryStream(100))
                {
                    using (StreamPrinter p = new StreamPrinter(ms))
                    {
                        p.Write(e.Initialize());
                        p.Write(e.Enable());
                        p.Write(e.OpenDrawer());

                        IPrinter iPrinter = new Printer();
                        iPrinter.PrintRawStream(printer.DeviceName, ms, "Receipt", false);
                    }
                }
            }

            // Waits half a second before returning after every branch, including when the
            // connection type matched none of them.
            System.Threading.Thread.Sleep(500);
        }

    }
}
