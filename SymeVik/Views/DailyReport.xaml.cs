/*
 * Prints a report of today's orders from a WPF page. The print handler loads orders created
 * between today's midnight and the next one, newest first. It sums subtotal, discount, total and
 * per-name tax amounts across them, and appends those sums as extra labelled rows tagged
 * RowTag.Total. It then passes the rows, column headers and cell styles to WpfPrinting, together
 * with the page's header and footer templates.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using ServiceStack.OrmLite;

namespace SymeVik.Views
{
    public partial class DailyReport : Page
    {
        public DailyReport()
        {
            InitializeComponent();
        }
        #region DataGrid preview scroll stop

        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            // Marking the event handled stops the window from visibly bouncing when a touch pan
            // reaches the grid's edge.
            e.Handled = true;
        }

        #endregion

        private void Print_Click(object sender, RoutedEventArgs e)
        {
            var wpfPrinting = new WpfPrinting();
            DateTime thisdate = DateTime.Now;
            // This is a half-open range. At 15:30 on a day, fromDate is that day's 00:00 and
            // toDate is the next day's 00:00, which the strict less-than excludes.
            var fromDate = thisdate.Date;
            var toDate = thisdate.AddDays(1).Date;
            List<Order> report = new List<Order>();
            try
            {
                using (IDbConnection db = App.dbFactory.OpenDbConnection())
                {
                    var q = db.From<Order>().Where(o => o.CreateDate >= fromDate && o.CreateDate < toDate).OrderByDescending(m => m.OrderId);
                    // LoadSelect also loads referenced rows such as Taxes, which the loop below
                    // sums.
                    report = db.LoadSelect(q);

                    Dictionary<string, decimal> taxlist = new Dictionary<string, decimal>();
                    decimal subtotal = 0, discount = 0, total = 0;
                    foreach (var order in report)
                    {
                        subtotal += order.Subtotal;
                        discount += order.Discount;
                        total += order.Total;
                        if (order.Taxes != null && order.Taxes.Any())
                        {
                            foreach (var tax in order.Taxes)
                            {
                                // A null tax name is mapped to a non-null key because dictionary
                                // keys cannot be null. Taxes with equal names are summed into one
                                // entry.
                                var key = tax.Name ?? "";
                                if (taxlist.ContainsKey(key))
                                {
                                    taxlist[key] += tax.Amount;
                                }
                                else
                                {
                                    taxlist.Add(key, tax.Amount);
                                }
                            }
                        }
                    }
                    // Summary rows reuse Order with only InvoiceNo as the label and Total as the
                    // amount. They print after the real orders in the order subtotal, discount,
                    // each tax name, total.
                    report.Add(new Order() { InvoiceNo = SymeVik.Languages.Language.Subtotal, Total = subtotal, Tag = RowTag.Total });
                    report.Add(new Order() { InvoiceNo = SymeVik.Languages.Language.Discount, Total = discount, Tag = RowTag.Total });
                    foreach (var kv in taxlist)
                    {
                        report.Add(new Order() { InvoiceNo = kv.Key, Total = kv.Value, Tag = RowTag.Total });
                    }
                    report.Add(new Order() { InvoiceNo = SymeVik.Languages.Language.Total, Total = total, Tag = RowTag.Total });
                }
                List<string> gridColHeader = new List<string>() { "Invoice No", "Customer", "Sold By", "Pay By", "Discount", "Tax", "Paid Amount", "Due", "Total" };
                // The styles match the nine headers by position, so both lists must change
                // together.
                List<CellStyles> cellstyles = new List<CellStyles> { CellStyles.BoldStyle, CellStyles.NoneStyle, CellStyles.NoneStyle, CellStyles.NoneStyle, CellStyles.RightStyle, CellStyles.RightStyle, CellStyles.RightStyle, CellStyles.RightStyle, CellStyles.BoldAndRightStyle };
                var grid = wpfPrinting.GetDataGridWithOutPagination(dataGridMain, report, gridColHeader, null, cellstyles, this);
                wpfPrinting.PrintDataGrid(grid, DataContext, (DataTemplate)FindResource("headerDataTemplate"), (DataTemplate)FindResource("footerDataTemplate"), 2, "PrintDataGridStyle", DataGridPrintStyleType.CellUserStyle, DataGridPrintWidthType.Auto, true);
            }
            catch (Exception ex)
            {
                // Any failure while loading or printing ends as an error toast, and nothing is
                // printed.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void dataGridMain_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                // Forces the grid's layout once it is loaded.
                dg.UpdateLayout();
                App.DoEvents();
            }
        }
    }
}
