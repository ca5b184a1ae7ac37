/*
 * Loads the store's receipt and label printers with one connection. Both are plain lists, so
 * database changes show only when a new instance is built. Each edit command takes the clicked row
 * as its parameter and ignores anything that is not its own printer type. It then swaps in the
 * create page for that printer's id, and that page loads the printer for editing.
 */
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System.Collections.Generic;
using System.Data;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Backs the printer page: the receipt printers and label printers of the signed-in store, read
    /// once when constructed, each opened for editing from its row.
    /// </summary>
    public class PrinterViewModel : BindableBase
    {
        public List<ReceiptPrinter> ReceiptPrinters { get; set; }
        public List<LabelPrinter> LabelPrinters { get; set; }

        public PrinterViewModel()
        {
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    ReceiptPrinters = db.Select<ReceiptPrinter>(p => p.StoreId == App.loginInfo.StoreId);
                    LabelPrinters = db.Select<LabelPrinter>(p => p.StoreId == App.loginInfo.StoreId);
                }
            }
            catch
            {
                // Any failure leaves both lists empty with no toast or log, so the page simply
                // shows no printers.
                ReceiptPrinters = new List<ReceiptPrinter>();
                LabelPrinters = new List<LabelPrinter>();
            }
        }

        private DelegateCommand<object> _EditReceiptPrinterCommand;
        public DelegateCommand<object> EditReceiptPrinterCommand
        {
            get
            {
                // Made on first read and kept in the field, so every binding gets the same command
                // instance.
                return _EditReceiptPrinterCommand ?? (_EditReceiptPrinterCommand = new DelegateCommand<object>(x =>
                {
                    var printer = x as ReceiptPrinter;
                    if (printer == null) return;
                    App.LoadPage(new ReceiptPrinterCreate(printer.ReceiptPrinterId), Language.Printer);
                }));
            }
        }

        private DelegateCommand<object> _EditLabelPrinterCommand;
        public DelegateCommand<object> EditLabelPrinterCommand
        {
            get
            {
                return _EditLabelPrinterCommand ?? (_EditLabelPrinterCommand = new DelegateCommand<object>(x =>
                {
                    var printer = x as LabelPrinter;
                    if (printer == null) return;
                    App.LoadPage(new LabelPrinterCreate(printer.LabelPrinterId), Language.Printer);
                }));
            }
        }
    }
}
