/*
 * These view models back the sales screens: a paged and filtered order list, a single-order view
 * with printing, recalculation and cancellation, a daily profit summary, and a receipt printer
 * editor. Each database step opens its own OrmLite connection from App.dbFactory, and several
 * queries are limited to App.loginInfo.StoreId. The auto-properties do not notify, so each loader
 * raises PropertyChanged by name once its data is in place. Screens move between each other
 * through App.LoadPage with a new view; for example, the order list opens SalesDetails by order
 * id. Failures are shown with App.ToastMessage or written through LogHelper, and the affected
 * properties keep their earlier or default values.
 */
using LiveCharts;
using LiveCharts.Wpf;
using Ookii.Dialogs.Wpf;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Printing;
using System.Windows;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Lists orders in a date window, filtered by keyword and creator, 30 per page. Page and
    /// _totalPages drive CurrentPage and the next and previous guards, and each load recomputes
    /// _totalPages from the filtered count.
    /// </summary>
    public class SalesReportViewModel : BindableBase
    {
        /// <summary>
        /// Each load replaces this with a new collection, and RaisePropertyChanged("Items") lets
        /// the view see the swap; DeleteCommand is the only place that removes an entry in place.
        /// </summary>
        public ObservableCollection<Order> Items { get; set; }
        /// <summary>
        /// Set through the view binding. The details and delete commands act on it and return at
        /// once when it is null.
        /// </summary>
        public Order SelectedItem { get; set; }

        /// <summary>
        /// The store's employees, with an entry at index 0 that has EmployeeId 0 and Language.All
        /// as its name.
        /// </summary>
        public List<Employee> Users { get; set; }
        /// <summary>
        /// The store's enabled taxes. The constructor uses them only to build TaxNo.
        /// </summary>
        public List<Model.Tax> Taxes { get; set; }

        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        public string Keywords { get; set; }
        /// <summary>
        /// Compared for equality with Order.CreateBy; null or empty applies no creator filter.
        /// </summary>
        public string CreateBy { get; set; }
        /// <summary>
        /// Holds the text that GetTaxNo builds from Taxes at construction.
        /// </summary>
        public string TaxNo { get; set; }

        /// <summary>
        /// Set by LoadOrders. It is zero when nothing matches; CurrentPage then reads "1 / 0", and
        /// NextPageCommand returns at once because 1 &gt;= 0.
        /// </summary>
        int _totalPages;
        /// <summary>
        /// Computed on each read, but the view only re-reads it when LoadOrders raises
        /// "CurrentPage".
        /// </summary>
        public string CurrentPage => string.Format("{0} / {1}", Page, _totalPages);
        /// <summary>
        /// The page number counts from 1; LoadOrders turns it into a row offset.
        /// </summary>
        public int Page { get; set; } = 1;

        public SalesReportViewModel()
        {
            // The default window is the year up to now. LoadOrders truncates the start to midnight
            // and runs the end through the whole current day.
            DateTime d = DateTime.Now;
            StartDate = d.AddYears(-1);
            EndDate = d;

            // Orders load first, with empty filters. If this load fails, the error is logged and
            // Items stays null.
            LoadOrders(StartDate, EndDate, "", "");

            // If the database call fails, both lists fall back to empty, so the Insert and
            // GetTaxNo below still have a list to work on.
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    Users = conn.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
                    Taxes = conn.Select<Model.Tax>(t => t.StoreId == App.loginInfo.StoreId && t.Enable == true);
                }
            }
            catch
            {
                Users = new List<Employee>();
                Taxes = new List<Model.Tax>();
            }

            // The "All" entry is added on both the success path and the failure path.
            Users.Insert(0, new Employee { FirstName = Language.All, EmployeeId = 0 });

            TaxNo = GetTaxNo(Taxes);
        }

        DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
                {
                    // A new search goes back to page 1 because the new filter may match fewer
                    // pages.
                    Page = 1;
                    LoadOrders(StartDate, EndDate, Keywords, CreateBy, Page);
                }
                ));
            }
        }

        DelegateCommand<object> _ButtonDetailsCommand;
        public DelegateCommand<object> ButtonDetailsCommand
        {
            get
            {
                return _ButtonDetailsCommand ?? (_ButtonDetailsCommand = new DelegateCommand<object>(x =>
                {
                    if (SelectedItem == null)
                        return;

                    // Opens the detail page for the selected order's id, titled Language.Sales.
                    App.LoadPage(new SalesDetails(SelectedItem.OrderId), Language.Sales);
                }
                ));
            }
        }

        DelegateCommand<object> _OrderDetailsCommand;
        public DelegateCommand<object> OrderDetailsCommand
        {
            get
            {
                return _OrderDetailsCommand ?? (_OrderDetailsCommand = new DelegateCommand<object>(x =>
                {
                    // Reads the order from the command parameter instead of SelectedItem, so a row
                    // button works without changing the selection. A null parameter casts to null
                    // and returns; any other type throws InvalidCastException.
                    var order = (Order)x;

                    if (order == null) return;

                    App.LoadPage(new SalesDetails(order.OrderId), Language.Sales);
                }
                ));
            }
        }

        DelegateCommand<object> _NextPageCommand;
        public DelegateCommand<object> NextPageCommand
        {
            get
            {
                return _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
                {
                    // The check uses _totalPages from the last load.
                    if (Page >= _totalPages)
                        return;

                    ++Page;
                    LoadOrders(StartDate, EndDate, Keywords, CreateBy, Page);
                }
                ));
            }
        }

        DelegateCommand<object> _PrevPageCommand;
        public DelegateCommand<object> PrevPageCommand
        {
            get
            {
                return _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
                {
                    // Stops at the first page.
                    if (Page <= 1)
                        return;

                    --Page;
                    LoadOrders(StartDate, EndDate, Keywords, CreateBy, Page);
                }
                ));
            }
        }

        DelegateCommand<object> _EditCommand;
        public DelegateCommand<object> EditCommand
        {
            get
            {
                return _EditCommand ?? (_EditCommand = new DelegateCommand<object>(x =>
                {
                    Order order = (Order)x;
                }
                ));
            }
        }

        DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand
        {
            get
            {
                return _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(x =>
                {
                    if (SelectedItem == null)
                        return;

                    try
                    {
                        // Deletes the row by id first. The list is only changed after the delete
                        // succeeds, so a failure leaves Items as it was and shows a toast.
                        using (IDbConnection conn = App.dbFactory.Open())
                        {
                            conn.Delete<Order>(v => v.OrderId == SelectedItem.OrderId);
                        }

                        // Removing the entry from the ObservableCollection updates the bound grid
                        // without a reload. _totalPages is not recomputed until the next load.
                        Items.Remove(SelectedItem);
                        SelectedItem = null;
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }
                ));
            }
        }

        /// <summary>
        /// Builds one query with the date range and optional filters, counts the matches to get the
        /// page total, then fetches one page. Paging, searching and construction all call it.
        /// </summary>
        internal void LoadOrders(DateTime startDate, DateTime endDate, string keywords = "", string createBy = "", int page = 1)
        {
            // For example, page 3 gives offset 60, which is rows 61 to 90 in descending OrderId
            // order.
            int limitSize = 30;
            int offset = (page - 1) * limitSize;

            try
            {
                // The range runs from the start day's midnight up to, but not including, the
                // midnight after the end day. Example: start 10 Mar 14:00 gives s = 10 Mar 00:00.
                // End 20 Mar 09:00 gives e = 21 Mar 00:00, so all of 20 Mar is included.
                DateTime s = startDate.Date;
                DateTime e = endDate.AddDays(1).Date;

                using (IDbConnection dbConnection = App.dbFactory.OpenDbConnection())
                {
                    // Ordering by OrderId descending puts the highest ids first and gives Skip and
                    // Take the same order on every page.
                    var q = dbConnection.From<Order>().Where(o => o.Date >= s && o.Date < e)
                            .OrderByDescending(m => m.OrderId);

                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        // The keyword matches an order in two ways: its InvoiceNo can equal the
                        // value Common.GetInvoice returns for the keyword, or its Customer can
                        // contain the keyword as it was typed.
                        var invoiceNo = Common.GetInvoice(keywords);
                        q.And(v => v.InvoiceNo == invoiceNo || v.Customer.Contains(keywords));
                    }

                    if (!string.IsNullOrEmpty(createBy))
                    {
                        q.And(c => c.CreateBy == createBy);
                    }

                    // The count runs before Skip and Take are added, so it covers every matching
                    // row. For example, 61 matches give Ceiling(61/30) = 3 pages.
                    long count = dbConnection.Count(q);
                    _totalPages = (int)Math.Ceiling((double)count / limitSize);

                    // Skip and Take change q in place, so the Select below returns only this page.
                    q.Skip(offset).Take(limitSize);
                    var list = dbConnection.Select(q);

                    Items = new ObservableCollection<Order>(list);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetType(), ex);
            }

            // These are raised outside the try, so the view also refreshes after a failure and
            // shows the Items it already had.
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }

        /// <summary>
        /// Builds "Name: Number " for each tax whose Number is not blank. For example, two such
        /// taxes give "A: 1 B: 2 " with a trailing space; no list, an empty list or no numbers give
        /// "".
        /// </summary>
        string GetTaxNo(List<Model.Tax> taxes)
        {
            string taxNo = "";
            if (taxes == null || !taxes.Any())
            {
                return taxNo;
            }
            foreach (Model.Tax tax in taxes)
            {
                if (!string.IsNullOrWhiteSpace(tax.Number))
                {
                    taxNo += $"{tax.Name}: {tax.Number} ";
                }
            }
            return taxNo;
        }
    }

    /// <summary>
    /// Shows one order with its lines and customer, filled by LoadOrder. The constructor sets empty
    /// placeholders so the bindings have values before that call.
    /// </summary>
    public class SalesDetailsViewModel : BindableBase
    {
        public List<OrderItem> Items { get; set; }
        public Order Order { get; set; }
        public Contacts Customer { get; set; }
        /// <summary>
        /// Holds the flags chosen in the print popup. PrintCommand checks receipts first, then
        /// order item labels, then shipping labels, and runs only the first branch that matches.
        /// </summary>
        public PrintingType PrintingType { get; set; }
        /// <summary>
        /// Shows whether the print popup is open. PrintCommand closes it after every attempt.
        /// </summary>
        public bool PopPrinting { get; set; }

        public bool CanEdit
        {
            get
            {
                // Depends on the enum order. It is true only while the status is below Completed,
                // and false when no order is set.
                return Order == null ? false : Order.OrderStatus < OrderStatus.Completed;
            }
            set
            {
            }
        }

        public bool CanCancel
        {
            get
            {
                // True while the status is below Cancelled. Both flags are computed, so the view
                // only updates them when LoadOrder or the cancel command raises their names.
                return Order == null ? false : Order.OrderStatus < OrderStatus.Cancelled;
            }
            set
            {

            }
        }

        public SalesDetailsViewModel()
        {
            Order = new Order();
            Items = new List<OrderItem>();
            // Both receipt flags start off.
            PrintingType = new PrintingType { StoreReceipt = false, CustomerReceipt = false };
        }

        DelegateCommand<object> _PrintCommand;
        public DelegateCommand<object> PrintCommand
        {
            get
            {
                return _PrintCommand ?? (_PrintCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        // Receipts take priority over either kind of label when more than one flag
                        // is set.
                        if (PrintingType.StoreReceipt || PrintingType.CustomerReceipt)
                        {
                            OrderHelper.PrintReceipt(Order, Items, PrintingType);
                        }
                        else if (PrintingType.OrderItemLabel)
                        {
                            LabelPrinter l = null;
                            using (IDbConnection conn = App.dbFactory.OpenDbConnection())
                            {
                                // Looks up the store's enabled order-item label printer. If none
                                // is found, l stays null, and the exception below becomes an error
                                // toast through the catch.
                                l = conn.Single<LabelPrinter>(p => p.Enabled == true && p.LabelType == PrinterLabelType.OrderItem
                                                        && p.StoreId == App.loginInfo.StoreId);
                            }

                            if (l == null)
                                throw new Exception(Language.CanNotFoundLabelPrinter);

                            // Prints from the order lines loaded by LoadOrder.
                            LabelPrinting.PrintOrderItemLabel(l, Items);
                        }
                        else if (PrintingType.ShippingLabel)
                        {
                            LabelPrinter l = null;
                            using (IDbConnection conn = App.dbFactory.OpenDbConnection())
                            {
                                l = conn.Single<LabelPrinter>(p => p.Enabled == true && p.LabelType == PrinterLabelType.Shipping
                                                        && p.StoreId == App.loginInfo.StoreId);
                            }

                            if (l == null)
                                throw new Exception(Language.CanNotFoundLabelPrinter);

                            // Uses the invoice number and Customer. LoadOrder sets Customer to a
                            // "Guest" contact when none is found.
                            LabelPrinting.PrintShippingLabel(l, Order.InvoiceNo, Customer);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }

                    // The popup closes whether printing succeeded or failed.
                    PopPrinting = false;
                    RaisePropertyChanged("PopPrinting");
                }
                ));
            }
        }

        DelegateCommand<object> _RecalculateCommand;
        public DelegateCommand<object> RecalculateCommand
        {
            get
            {
                return _RecalculateCommand ?? (_RecalculateCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        // The order is reloaded only when OrderHelper.UpdateOrder returns true.
                        // The success toast shows in either case unless the call throws.
                        if (OrderHelper.UpdateOrder(Order.OrderId))
                        {
                            LoadOrder(Order.OrderId);
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }
                ));
            }
        }

        DelegateCommand<object> _OrderInvoiceCommand;
        public DelegateCommand<object> OrderInvoiceCommand
        {
            get
            {
                return _OrderInvoiceCommand ?? (_OrderInvoiceCommand = new DelegateCommand<object>(x =>
                {
                    // Opens the archived invoice page for this order's invoice number.
                    App.LoadPage(new ArchivedInvoice(Order.InvoiceNo), Language.Invoice);
                    return;
                }));
            }
        }

        DelegateCommand<object> _OrderEditCommand;
        public DelegateCommand<object> OrderEditCommand
        {
            get
            {
                return _OrderEditCommand ?? (_OrderEditCommand = new DelegateCommand<object>(x =>
                {
                    // Opens the sales register on this order's id.
                    App.LoadPage(new SalesRegister(Order.OrderId), Language.Sales);
                    return;
                }));
            }
        }

        DelegateCommand<object> _OrderCancelCommand;
        public DelegateCommand<object> OrderCancelCommand
        {
            get
            {
                return _OrderCancelCommand ?? (_OrderCancelCommand = new DelegateCommand<object>(x =>
                {
                    // Opens a modal confirmation. Only the Left result goes on; Language.Yes is
                    // the first button label passed.
                    MessageWindow m = new MessageWindow(Language.AreYouSureToCancelTheOrder,
                        Language.Question, Language.Yes, Language.No, MessageWindow.MessageIcon.Question)
                    {
                        Owner = Window.GetWindow(App.Current.MainWindow)
                    };
                    m.ShowDialog();

                    if (m.WindowResultButton == MessageWindow.WindowResult.Left)
                    {
                        try
                        {
                            using (IDbConnection conn = App.dbFactory.Open())
                            {
                                // Reads the order again from the database to catch a cancel made
                                // elsewhere. If it is already cancelled, the local status is
                                // updated and an error toast is shown, and stock is not returned a
                                // second time.
                                Order o = conn.SingleById<Order>(Order.OrderId);

                                if (o != null && o.OrderStatus == OrderStatus.Cancelled)
                                {
                                    Order.OrderStatus = OrderStatus.Cancelled;
                                    throw new Exception(Language.TheOrderHasCancelled);
                                }

                                // The status change and the stock returns share one transaction.
                                // If any update throws, the transaction is disposed without
                                // Commit, so neither the status nor the stock changes.
                                using (IDbTransaction t = conn.OpenTransaction())
                                {
                                    conn.UpdateOnly(new Order { OrderStatus = OrderStatus.Cancelled }, v => v.OrderStatus, v => v.OrderId == Order.OrderId);

                                    foreach (var item in Items)
                                    {
                                        // Adds each line's quantity back to its item's stock, but
                                        // only for items with StockTracking. For example, a line
                                        // of 3 on a stock of 10 gives 13; items without tracking
                                        // are not touched.
                                        conn.UpdateAdd(() => new Item
                                        {
                                            Quantity = item.Quantity
                                        },
                                        i => i.ItemId == item.ItemId
                                        && i.StockTracking == true);
                                    }

                                    t.Commit();
                                }

                                // The local copy is marked only once the cancel is committed.
                                Order.OrderStatus = OrderStatus.Cancelled;
                            }
                        }
                        catch (Exception ex)
                        {
                            App.ToastMessage(ex.Message, MessageType.Error);
                        }

                        // Raised after success or failure, so the cancel button follows the local
                        // status.
                        RaisePropertyChanged("CanCancel");
                    }
                }));
            }
        }

        /// <summary>
        /// LoadSingleById loads the order together with its references. An unknown id gives an
        /// empty Order and leaves Items and Customer as they were.
        /// </summary>
        internal void LoadOrder(int id)
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    Order = conn.LoadSingleById<Order>(id);
                    if (Order == null)
                    {
                        Order = new Order();
                    }
                    else
                    {
                        Items = conn.Select<OrderItem>(o => o.OrderId == id);
                        // Looks the customer up by CustomerId; no match leaves it null.
                        Customer = conn.SingleById<Contacts>(Order.CustomerId);
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            // The guest contact covers a missing customer, a missing order and a failed load,
            // whenever Customer is still null.
            if (Customer == null)
            {
                Customer = new Contacts { FirstName = "Guest" };
            }

            // All five names are raised because none of these properties notifies by itself.
            RaisePropertyChanged("Order");
            RaisePropertyChanged("Items");
            RaisePropertyChanged("Customer");
            RaisePropertyChanged("CanEdit");
            RaisePropertyChanged("CanCancel");
        }
    }

    public class SalesChartViewModel : BindableBase
    {
        public SalesChartViewModel()
        {

        }
    }

    /// <summary>
    /// The signed-in store's completed orders summed by day of sale (subtotal, net sales and
    /// profit as OrderHelper stored them), with a total row; each row's label is in InvoiceNo.
    /// </summary>
    public class ProfitViewModel : BindableBase
    {
        /// <summary>
        /// Holds one built Order per day with sales, followed by a total row. Only InvoiceNo,
        /// Subtotal, NetSales and Profit are filled, plus Tag on the total row.
        /// </summary>
        public List<Order> Items { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }

        DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand => _SearchCommand ??
            (_SearchCommand = new DelegateCommand<object>(x => LoadItems(StartDate, EndDate)));

        public ProfitViewModel()
        {
            // Opens on this month up to today.
            DateTime now = DateTime.Now;
            StartDate = new DateTime(now.Year, now.Month, 1);
            EndDate = now;
            LoadItems(StartDate, EndDate);
        }

        internal void LoadItems(DateTime startDate, DateTime endDate)
        {
            // Uses the same half-open day range as the sales list, but filters on CreateDate.
            DateTime from = startDate.Date;
            DateTime to = endDate.AddDays(1).Date;
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    // Rows without a CreateDate fail the range comparison in the query, so
                    // CreateDate.Value below has a value for every returned order.
                    var orders = db.Select<Order>(o => o.StoreId == App.loginInfo.StoreId && o.OrderStatus == OrderStatus.Completed
                        && o.CreateDate >= from && o.CreateDate < to);
                    // Groups are sorted by day ascending and labelled with the short date of the
                    // current culture. For example, three orders across two days give two rows;
                    // days with no sales get no row.
                    Items = orders.GroupBy(o => o.CreateDate.Value.Date).OrderBy(g => g.Key).Select(g => new Order
                    {
                        InvoiceNo = g.Key.ToShortDateString(),
                        Subtotal = g.Sum(o => o.Subtotal),
                        NetSales = g.Sum(o => o.NetSales),
                        Profit = g.Sum(o => o.Profit)
                    }).ToList();
                    // The total is summed over the raw orders, so it equals the sum of the daily
                    // rows. Tag marks it as the total row.
                    Items.Add(new Order
                    {
                        InvoiceNo = Language.Total,
                        Subtotal = orders.Sum(o => o.Subtotal),
                        NetSales = orders.Sum(o => o.NetSales),
                        Profit = orders.Sum(o => o.Profit),
                        Tag = RowTag.Total
                    });
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(GetType(), ex);
            }
            // Raised outside the try, so the view refreshes even after a logged failure.
            RaisePropertyChanged("Items");
        }
    }

    /// <summary>
    /// Creates or edits a receipt printer. It lists the local print queues and the store's
    /// terminals; LoadItem switches it to edit mode, and SaveCommand inserts or updates the printer
    /// and assigns it to the checked terminals.
    /// </summary>
    public class ReceiptPrinterCreateViewModel : BindableBase
    {
        /// <summary>
        /// Connects to the local machine's print server; Devices is filled from its queues.
        /// </summary>
        PrintServer _printServer;
        public ReceiptPrinter ReceiptPrinter { get; set; }
        /// <summary>
        /// Holds the full names of the print queues. It stays empty if listing them fails.
        /// </summary>
        public List<string> Devices { get; set; }
        /// <summary>
        /// The store's terminals. Checked marks the ones that receive this printer on save.
        /// </summary>
        public List<Terminal> Terminals { get; set; }

        /// <summary>
        /// These three flags are set from ConnectType by SwithConnectType. Ethernet and WiFi both
        /// set IsLan.
        /// </summary>
        public bool IsSerial { get; set; }
        public bool IsLan { get; set; }

        public bool IsUSB { get; set; }

        /// <summary>
        /// Builds a new list of every enum value on each read.
        /// </summary>
        public IList<PrinterConnectType> ConnectTypes
        {
            get
            {
                return Enum.GetValues(typeof(PrinterConnectType)).Cast<PrinterConnectType>().ToList();
            }
        }

        public IList<PaperWidth> PaperWidthes
        {
            get
            {
                return Enum.GetValues(typeof(PaperWidth)).Cast<PaperWidth>().ToList();
            }
        }

        public ReceiptPrinterCreateViewModel()
        {
            ReceiptPrinter = new ReceiptPrinter();
            // LoadItem reads Terminals, so it must run after this constructor has filled them.
            LoadPrinterEquipment();

            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    Terminals = conn.Select<Terminal>(t => t.StoreId == App.loginInfo.StoreId);
                }
            }
            catch
            {
                Terminals = new List<Terminal>();
            }
        }

        DelegateCommand<object> _ChangedTypeCommand;
        public DelegateCommand<object> ChangedTypeCommand
        {
            get
            {
                // Recomputes the connection flags after the view changes ConnectType.
                return _ChangedTypeCommand ?? (_ChangedTypeCommand = new DelegateCommand<object>(x =>
                {
                    SwithConnectType();
                }
                ));
            }
        }

        DelegateCommand<object> _SaveCommand;
        public DelegateCommand<object> SaveCommand
        {
            get
            {
                return _SaveCommand ?? (_SaveCommand = new DelegateCommand<object>(x =>
                {
                    try
                    {
                        // The store id is set before saving, for both insert and update.
                        ReceiptPrinter.StoreId = App.loginInfo.StoreId;

                        using (IDbConnection conn = App.dbFactory.Open())
                        {
                            // An id of 0 means a new printer. Insert with selectIdentity true
                            // returns the new id, which is stored back so the terminal update
                            // below uses it and a second save updates instead of inserting.
                            if (ReceiptPrinter.ReceiptPrinterId == 0)
                            {
                                ReceiptPrinter.ReceiptPrinterId = Convert.ToInt32(conn.Insert(ReceiptPrinter, true));
                            }
                            else
                            {
                                conn.Update(ReceiptPrinter);
                            }

                            // Only checked terminals are written. An unchecked terminal keeps
                            // whatever PrinterId it already had.
                            foreach (Terminal terminal in Terminals)
                            {
                                if (terminal.Checked)
                                {
                                    conn.UpdateOnly(new Terminal { PrinterId = ReceiptPrinter.ReceiptPrinterId },
                                        t => t.PrinterId, t => t.TerminalId == terminal.TerminalId);
                                }
                            }
                        }

                        App.ToastMessage(Language.SuccessfullySubmitted, MessageType.Success);
                        // After a successful save, the page moves to the printer list.
                        App.LoadPage(new Printer(0), Language.Printer);

                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                        LogHelper.WriteLog(GetType(), ex.Message);
                    }
                }
                ));
            }
        }

        internal void LoadItem(int id)
        {
            try
            {
                using (IDbConnection conn = App.dbFactory.Open())
                {
                    // SingleById returns null for an unknown id, which falls back to a new
                    // printer. Otherwise each terminal is checked when its PrinterId matches this
                    // printer.
                    ReceiptPrinter = conn.SingleById<ReceiptPrinter>(id);
                }

                if (ReceiptPrinter == null)
                {
                    ReceiptPrinter = new ReceiptPrinter();
                }
                else
                {
                    foreach (Terminal terminal in Terminals)
                    {
                        terminal.Checked = terminal.PrinterId == ReceiptPrinter.ReceiptPrinterId;
                    }
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }

            RaisePropertyChanged("ReceiptPrinter");
            RaisePropertyChanged("Terminals");

            // Recomputed after loading so the connection fields match the loaded type.
            SwithConnectType();
        }

        void LoadPrinterEquipment()
        {
            _printServer = new PrintServer();

            try
            {
                Devices = new List<string>();
                foreach (PrintQueue pq in _printServer.GetPrintQueues())
                {
                    Devices.Add(pq.FullName);
                }
            }
            catch (Exception ex)
            {
                App.ToastMessage(ex.Message, MessageType.Error);
            }
        }

        void SwithConnectType()
        {
            // Sets exactly one group flag for Serial, Ethernet or WiFi, and USB. Any other connect
            // type leaves all three false.
            IsSerial = ReceiptPrinter.ConnectType == PrinterConnectType.Serial;
            IsLan = ReceiptPrinter.ConnectType == PrinterConnectType.Ethernet
                || ReceiptPrinter.ConnectType == PrinterConnectType.WiFi;
            IsUSB = ReceiptPrinter.ConnectType == PrinterConnectType.USB;

            RaisePropertyChanged("IsSerial");
            RaisePropertyChanged("IsLan");
            RaisePropertyChanged("IsUSB");
        }
    }
}
