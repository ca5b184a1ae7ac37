/*
 * Runs TerminalPrinting against a loopback TcpListener configured as an Ethernet receipt printer
 * and checks the raw bytes it sends. Printed starts the listener, collects everything one
 * connection sends until it closes, and restores the thread cultures afterwards. Count and Line
 * build the expected bytes and text. The sale test covers two copies, totals, tax numbers and the
 * drawer kick; the return test covers refund lines and the final cut; the last test covers a bare
 * drawer opening.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Xunit;

namespace SymeVik.Tests
{
    /// <summary>
    /// Receipts as OrderHelper prints them, in the store's culture, to a network printer (a TCP
    /// listener on loopback standing for the printer's raw port).
    /// </summary>
    public class ReceiptTests
    {
        static readonly byte[] Init = { 0x1B, 0x40, 0x1B, 0x3D, 0x01 };              // ESC @, ESC = 1
        static readonly byte[] FeedThenCut = { 0x1B, 0x64, 5, 0x1D, 0x56, 0x00 };    // ESC d 5, GS V 0
        static readonly byte[] FeedAndCut = { 0x1D, 0x56, 0x41, 5 };                 // GS V 65 5
        static readonly byte[] Drawer = { 0x1B, 0x70, 0x00, 0x19, 0xFA };            // ESC p 0 25 250

        /// <summary>
        /// A one-line order of two units, a store with one tax number and customer 42, shared by
        /// the tests.
        /// </summary>
        readonly Store store = new Store { Name = "Corner Shop", Address = "1 Main St", FooterText = "Thank you!", Taxes = new List<Tax> { new Tax { Name = "GST", Number = "12345 RT0001" } } };
        readonly List<OrderItem> items = new List<OrderItem> { new OrderItem { Name = "Green Tea", Quantity = 2, RetailPrice = 4.50m, Subtotal = 9.00m } };
        readonly Contacts customer = new Contacts { ContactsId = 42, FirstName = "Ann" };

        /// <summary>What the printer at the given address receives while print runs.</summary>
        static byte[] Printed(Action<ReceiptPrinter> print)
        {
            // Port 0 lets the system choose a free port, which is read back below for the
            // printer's settings.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var culture = Thread.CurrentThread.CurrentCulture;
            var uiCulture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                // Accepts a single connection and reads until the printer side closes it, so print
                // must finish and close its socket before the 10-second wait runs out.
                var received = Task.Run(() =>
                {
                    using (var client = listener.AcceptTcpClient())
                    using (var bytes = new MemoryStream())
                    {
                        client.GetStream().CopyTo(bytes);
                        return bytes.ToArray();
                    }
                });
                print(new ReceiptPrinter { ConnectType = PrinterConnectType.Ethernet, LanIP = "127.0.0.1", LanPort = ((IPEndPoint)listener.LocalEndpoint).Port, PaperWidth = PaperWidth.mm80 });
                Assert.True(received.Wait(10000));
                return received.Result;
            }
            finally
            {
                // TerminalData sets the receipt's culture on the thread, as OrderHelper.Print knows.
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                listener.Stop();
            }
        }

        static int Count(byte[] bytes, byte[] part)
        {
            // Counts every position where part occurs, overlaps included: {1,1,1} holds {1,1}
            // twice. bytes may be at most one byte shorter than part; otherwise Range gets a
            // negative count and throws.
            return Enumerable.Range(0, bytes.Length - part.Length + 1).Count(i => bytes.Skip(i).Take(part.Length).SequenceEqual(part));
        }

        static string Line(string label, string value)
        {
            // Builds a two-column receipt row: label and colon padded right to 24, value padded
            // left to 24. For example, "GST:" is followed by 20 spaces, then 19 spaces and
            // "$0.45". Longer text is not cut.
            return (label + ":").PadRight(24) + value.PadLeft(24) + "\n";
        }

        [Fact]
        public void SaleReceiptPrintsStoreAndCustomerCopiesThenOpensTheDrawer()
        {
            var order = new Order { InvoiceNo = "A1001", Subtotal = 9.00m, Total = 9.45m, PaidAmount = 10m, ChangeAmount = 0.55m, Payby = "Cash" };
            order.Taxes.Add(new OrderTax { Name = "GST", Amount = 0.45m });

            var bytes = Printed(printer => new TerminalPrinting("en-US").PrintOrderReceipt(
                new PrintingType { StoreReceipt = true, CustomerReceipt = true }, store, order, items, printer, customer, openDrawer: true));
            var text = Encoding.UTF8.GetString(bytes);

            Assert.Equal(Init, bytes.Take(Init.Length));
            // The item line appears once per copy, store and customer.
            Assert.Equal(2, Count(bytes, Encoding.UTF8.GetBytes("Green Tea\n" + Language.Qty + ":2, " + Language.Price + ":4.50 / ea")));
            Assert.Contains(Line(Language.Subtotal, "$9.00"), text);
            Assert.Contains(Line("GST", "$0.45"), text);
            Assert.Contains(Line(Language.Total, "$9.45"), text);
            Assert.Contains(Line(Language.Change, "$0.55"), text);
            Assert.Contains("GST: 12345 RT0001\n", text);
            // The customer id is zero-padded to six digits: 42 prints as #000042.
            Assert.Contains(Language.CUST + "  : #000042\n", text);
            Assert.Equal(1, Count(bytes, Encoding.UTF8.GetBytes(Language.CUSTOMERCOPY)));
            Assert.Equal(2, Count(bytes, FeedThenCut));
            // The customer-copy label comes after the first cut, so the store copy prints first.
            Assert.True(text.IndexOf(Language.CUSTOMERCOPY, StringComparison.Ordinal) > text.IndexOf("\x1D\x56\x00", StringComparison.Ordinal));
            // With openDrawer set, the drawer kick is the very last thing sent, after both cuts.
            Assert.Equal(Drawer, bytes.Skip(bytes.Length - Drawer.Length));
        }

        [Fact]
        public void ReturnReceiptPrintsTheReturnedItemsAndRefund()
        {
            var returnOrder = new OrderReturn { InvoiceNo = "A1001", Date = new DateTime(2024, 3, 10), Subtotal = 9.00m, Tax = 0.45m, Total = 9.45m, Payby = "Cash" };

            var bytes = Printed(printer => new TerminalPrinting("en-US").PrintReturnReceipt(
                new PrintingType { StoreReceipt = true }, store, returnOrder, items, printer));
            var text = Encoding.UTF8.GetString(bytes);

            Assert.Contains(Language.ReturnItems + "\n", text);
            Assert.Contains("Green Tea\n", text);
            // en-US short date format, month first.
            Assert.Contains((Language.Order + ": #A1001").PadRight(24) + "Date: 3/10/2024".PadLeft(24) + "\n", text);
            Assert.Contains(Line(Language.Tax, "$0.45"), text);
            Assert.Contains(Line(Language.Total, "$9.45"), text);
            Assert.DoesNotContain(Language.CUSTOMERCOPY, text);
            // Return receipts end with FeedAndCut and never kick the drawer.
            Assert.Equal(FeedAndCut, bytes.Skip(bytes.Length - FeedAndCut.Length));
            Assert.Equal(0, Count(bytes, Drawer));
        }

        [Fact]
        public void OpenDrawerSendsOnlyTheDrawerKick()
        {
            var bytes = Printed(printer => TerminalPrinting.OpenDrawer(printer));

            // Nothing but the initialisation and the drawer kick is sent: no text and no cut.
            Assert.Equal(Init.Concat(Drawer), bytes);
        }
    }
}
