/*
 * Shows a sales report page and lets the user print it or export it to an XLSX file; the grid is
 * filled by the view model when the page loads. Print and export do not reuse the view model's
 * rows. Each opens its own database connection and queries the logged-in store's completed orders
 * for the date range and keyword typed into the page's controls. It then appends summary rows
 * tagged as totals before handing the list to the print or Excel helper. Both handlers repeat the
 * same query and totals logic, so a change to one usually needs the same change in the other.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using SymeVik.Helper;
using SymeVik.Model;
using SymeVik.ViewModels;
using ServiceStack.OrmLite;

namespace SymeVik.Views
{
    /// <summary>
/// Display sales report with filters and export/print options
/// </summary>
public partial class SalesReport : Page
    {
        private readonly SalesReportViewModel _vm;
        public SalesReport()
        {
            InitializeComponent();
            
            // Page_Loaded uses _vm without a check, so by the time InitializeComponent returns the
            // DataContext must already be a SalesReportViewModel.
            _vm = DataContext as SalesReportViewModel;
        }

        /// <summary>
/// Open the due list page
/// </summary>
private void DueList_Click(object sender, RoutedEventArgs e)
        {
            App.LoadPage(new DueList(), Languages.Language.Sales);
        }

        /// <summary>
        /// Marking the event handled stops WPF from bouncing the window when a touch pan on the
        /// grid reaches the end of its scroll range.
        /// </summary>
        private void DataGrid_ManipulationBoundaryFeedback(object sender, ManipulationBoundaryFeedbackEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
/// Prints the current sales report grid using WPF printing
/// </summary>
private void Print_Click(object sender, RoutedEventArgs e)
        {
            var wpfPrinting = new WpfPrinting();
            var orders = new List<Order>();
            // The range runs from the start day's midnight up to the midnight after the end day, so
            // it covers every time on both selected days; with no date chosen, today is used.
            // Example: 3 to 5 March gives Date >= 3 March 00:00 and Date < 6 March 00:00.
            var fromDate = (startDate.SelectedDate ?? DateTime.Now).Date;
            var toDate = (endDate.SelectedDate ?? DateTime.Now).AddDays(1).Date;

            try
            {
                using (var dbconn = App.dbFactory.Open())
                {
                    // Only completed orders of the logged-in store are selected. They are ordered
                    // by OrderId, which fixes the order of the detail rows ahead of the appended
                    // totals.
                    var q = dbconn.From<Order>().Where(o => o.Date >= fromDate && o.Date < toDate && 
                        o.StoreId == App.loginInfo.StoreId && o.OrderStatus == OrderStatus.Completed).OrderBy(m => m.OrderId);

                    // A non-blank keyword adds a filter: the invoice number must equal what
                    // Common.GetInvoice returns for the text, or the customer must contain the
                    // text. A blank or whitespace box leaves only the date, store and status
                    // filter.
                    if (!string.IsNullOrWhiteSpace(keywords.Text))
                    {
                        var invoiceNo = Common.GetInvoice(keywords.Text);
                        q.And(v => v.InvoiceNo == invoiceNo || v.Customer.Contains(keywords.Text));
                    }

                    // LoadSelect runs the query and also loads the referenced records of each
                    // order; orders whose Taxes are null or empty are skipped by the check below.
                    orders = dbconn.LoadSelect<Order>(q);
                    var taxesDict = new Dictionary<string, decimal>();
                    var subtotal = 0m;
                    var netsales = 0m;
                    var profit = 0m;

                    // Example: two orders with NetSales 100 and 50, Tax 8 and 4, and ShippingFee 5
                    // and 0 give subtotal 150 and netsales 167. The first is shown under the
                    // NetSales label and the second under Total.
                    foreach (var o in orders)
                    {
                        subtotal += o.NetSales;
                        profit += o.Profit;
                        netsales += (o.NetSales + o.Tax + o.ShippingFee);

                        if (o.Taxes != null && o.Taxes.Any())
                        {
                            foreach (var m in o.Taxes)
                            {
                                // Taxes are grouped by name, so a GST of 3 on one order and 4 on
                                // another become one GST row of 7. A tax with a null name is
                                // summed under the empty-string key.
                                var name = m.Name ?? "";
                                if (taxesDict.ContainsKey(name))
                                    taxesDict[name] += m.Amount;
                                else
                                    taxesDict.Add(name, m.Amount);
                            }

                        }
                    }

                    // Summary rows are plain Order objects tagged RowTag.Total and added after the
                    // query, so they print below every order: NetSales, Profit, one row per tax
                    // name, then Total.
                    orders.Add(new Order { InvoiceNo = Languages.Language.NetSales, Total = subtotal, Tag = RowTag.Total });
                    orders.Add(new Order { InvoiceNo = Languages.Language.Profit, Total = profit, Tag = RowTag.Total });
                    foreach (var k in taxesDict)
                    {
                        orders.Add(new Order { InvoiceNo = k.Key, Total = k.Value, Tag = RowTag.Total });
                    }
                    orders.Add(new Order { InvoiceNo = Languages.Language.Total, Total = netsales, Tag = RowTag.Total });
                }

                // The header, sort-flag and cell-style lists match by position and each holds ten
                // entries; the fourth column has an empty header and is not sortable. Adding or
                // removing a column means changing all three lists together.
                List<string> headers = new List<string> { "Invoice No", "Customer", "Date", "", "Pay By", "Cashier", "Subtotal", "Net Sale", "Profit", "Total" };
                List<bool> canSorts = new List<bool> { true, true, true, false, true, true, true, true, true, true };
                List<CellStyles> cellStyles = new List<CellStyles> { 
                CellStyles.BoldStyle, CellStyles.NoneStyle,
                CellStyles.NoneStyle, CellStyles.NoneStyle,
                CellStyles.NoneStyle, CellStyles.NoneStyle, 
                CellStyles.RightStyle, CellStyles.RightStyle, CellStyles.RightStyle, CellStyles.BoldAndRightStyle};
                // The print grid is built from reportDataGrid but filled with the freshly queried
                // orders and totals, not with the rows shown on screen.
                DataGrid dg = wpfPrinting.GetDataGridWithOutPagination(reportDataGrid, orders, headers, canSorts, cellStyles, this);
                wpfPrinting.PrintDataGrid(dg, DataContext, FindResource("headerDataTemplate") as DataTemplate, FindResource("footerDataTemplate") as DataTemplate,
                    2, "PrintDataGridStyle", DataGridPrintStyleType.CellUserStyle, DataGridPrintWidthType.Auto, true);
            }
            catch (Exception ex)
            {
                // Any failure, from opening the database to printing, is shown as an error toast
                // with the exception message instead of escaping the click handler.
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        /// <summary>
        /// Forces a measure and arrange pass on the grid as soon as it loads, then calls
        /// App.DoEvents.
        /// </summary>
        private void reportDataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var dg = sender as DataGrid;
            if (dg != null)
            {
                dg.UpdateLayout();
                App.DoEvents();
            }
        }

        /// <summary>
/// Exports the current report to an Excel file chosen by the user
/// </summary>
private void ExportExcelButton_Click(object sender, RoutedEventArgs e)
        {
            var sfd = new SaveFileDialog
            {
                Filter = @"XLSX files|*.xlsx"
            };

            var result = sfd.ShowDialog();
            // ShowDialog returns false or null when the dialog is cancelled or closed, and both
            // end the handler before any database work.
            if (result != true)
                return;

            try
            {
                // The date range is the same as in printing: midnight of the start day up to
                // midnight after the end day, with today used for an empty picker.
                var fromDate = (startDate.SelectedDate ?? DateTime.Now).Date;
                var toDate = (endDate.SelectedDate ?? DateTime.Now).AddDays(1).Date;
                List<Order> orders = new List<Order>();
                using (var dbconn = App.dbFactory.Open())
                {
                    var q = dbconn.From<Order>().Where(o => o.Date >= fromDate && o.Date < toDate &&
                        o.StoreId == App.loginInfo.StoreId && o.OrderStatus == OrderStatus.Completed).OrderBy(m => m.OrderId);

                    if (!string.IsNullOrWhiteSpace(keywords.Text))
                    {
                        var invoiceNo = Common.GetInvoice(keywords.Text);
                        q.And(v => v.InvoiceNo == invoiceNo || v.Customer.Contains(keywords.Text));
                    }

                    orders = dbconn.LoadSelect<Order>(q);
                    var taxesDict = new Dictionary<string, decimal>();
                    var subtotal = 0m;
                    var netsales = 0m;
                    var profit = 0m;

                    // The totals follow the same rules as in Print_Click: NetSales holds the
                    // summed NetSales, and Total also adds each order's Tax and ShippingFee.
                    foreach (var o in orders)
                    {
                        subtotal += o.NetSales;
                        profit += o.Profit;
                        netsales += (o.NetSales + o.Tax + o.ShippingFee);

                        if (o.Taxes != null && o.Taxes.Any())
                        {
                            foreach (var m in o.Taxes)
                            {
                                var name = m.Name ?? "";
                                if (taxesDict.ContainsKey(name))
                                    taxesDict[name] += m.Amount;
                                else
                                    taxesDict.Add(name, m.Amount);
                            }

                        }
                    }

                    orders.Add(new Order { InvoiceNo = Languages.Language.NetSales, Total = subtotal, Tag = RowTag.Total });
                    orders.Add(new Order { InvoiceNo = Languages.Language.Profit, Total = profit, Tag = RowTag.Total });
                    foreach (var k in taxesDict)
                    {
                        orders.Add(new Order { InvoiceNo = k.Key, Total = k.Value, Tag = RowTag.Total });
                    }
                    orders.Add(new Order { InvoiceNo = Languages.Language.Total, Total = netsales, Tag = RowTag.Total });
                }

                // xmlNames, headers and columnWidths are parallel lists of ten entries, one per
                // Excel column in this order. floats names five of those columns and is passed to
                // the helper separately. Keep all of them aligned when editing columns.
                var xmlNames = new List<string> { "InvoiceNo", "Customer", "CreateDate", "OrderStatus", "Payby", "CreateBy", "Subtotal", "NetSales", "Profit", "Total" };
                var headers = new List<string> { "Invoice No", "Customer", "Date", "Status", "Pay by", "Cashier", "Subtotal", "NetSales", "Profit", "Total" };
                var floats = new List<string> { "OrderStatus", "Payby", "Subtotal", "NetSales", "Profit" };
                var columnWidths = new List<uint> { 20, 40, 30, 20, 20, 20, 15, 15, 15, 15 };

                DatasToExcelHelper.ExportDatasToExcelAsFile(orders, xmlNames, headers, floats, columnWidths, sfd.FileName);
                // The success toast is reached only when the export returns without throwing; an
                // exception skips it and shows the error toast instead.
                App.ToastMessage(Languages.Language.FileSavedSuccessfully, MessageType.Success);
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // The grid is filled from the view model's own StartDate, EndDate, Keywords, CreateBy
            // and Page. Print and export instead read the date pickers and keyword box directly
            // and ignore CreateBy and Page.
            _vm.LoadOrders(_vm.StartDate, _vm.EndDate, _vm.Keywords, _vm.CreateBy, _vm.Page);
        }
    }
}
