/*
 * Pages through one store's invoices. SearchCommand resets to page 1 and the page commands step
 * Page within 1 to _totalPages, each calling LoadInvoice with the current filters. LoadInvoice
 * counts all matches, works out the page count, then fetches one page ordered by descending
 * InvoiceId and replaces Items. The constructor sets the date window and loads the store's
 * employees for the user filter, plus a first entry for all users. Items and CurrentPage are
 * announced by hand because their properties raise no notification themselves.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using SymeVik.Views;

namespace SymeVik.ViewModels
{
    /// <summary>
    /// Lists the store's invoices created in a date window, 30 per page, newest first, optionally
    /// narrowed to one invoice number and to the user who created them.
    /// </summary>
    public class InvoiceListViewModel : BindableBase
    {
        /// <summary>
        /// 0 until the first LoadInvoice; then NextPageCommand does nothing and CurrentPage reads
        /// "1 / 0".
        /// </summary>
        int _totalPages;
        private DelegateCommand<object> _SearchCommand;
        private DelegateCommand<object> _DetailsCommand;
        private DelegateCommand<object> _NextPageCommand;
        private DelegateCommand<object> _PrevPageCommand;

        public ObservableCollection<Invoice> Items { get; set; }
        public Invoice SelectedItem { get; set; }
        public List<Employee> Users { get; set; }
        public string InvoiceNo { get; set; }
        public string CreateBy { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        /// <summary>
        /// Computed on read, so the view sees a new value only when LoadInvoice raises CurrentPage.
        /// </summary>
        public string CurrentPage => $"{Page} / {_totalPages}";
        public int Page { get; set; } = 1;

        /// <summary>
        /// The default window is the last year up to today; the page loads the list when shown.
        /// </summary>
        public InvoiceListViewModel()
        {
            var endDate = DateTime.Now;
            StartDate = endDate.AddYears(-1);
            EndDate = endDate;
            Items = new ObservableCollection<Invoice>();

            // If the employees cannot be loaded, the filter offers only the all-users entry.
            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Users = db.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
                }
            }
            catch
            {
                Users = new List<Employee>();
            }
            // Entry 0 stands for every user: its Username is null, so no CreateBy filter applies.
            Users.Insert(0, new Employee { FirstName = Language.All, EmployeeId = 0 });
        }

        public DelegateCommand<object> SearchCommand =>
            _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
            {
                // A new search always starts at page 1, since the old page may lie past the end of
                // the new result.
                Page = 1;
                LoadInvoice(StartDate, EndDate, InvoiceNo, CreateBy, Page);
            }));

        public DelegateCommand<object> DetailsCommand =>
            _DetailsCommand ?? (_DetailsCommand = new DelegateCommand<object>(x =>
            {
                var invoice = x as Invoice;
                if (invoice == null)
                    return;

                App.LoadPage(new InvoiceCreate(invoice.InvoiceNo), Language.Invoice);
            }));

        public DelegateCommand<object> NextPageCommand =>
            _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
            {
                // On the last page, or with no pages, nothing is reloaded.
                if (Page >= _totalPages)
                    return;

                Page++;
                LoadInvoice(StartDate, EndDate, InvoiceNo, CreateBy, Page);
            }));

        public DelegateCommand<object> PrevPageCommand =>
            _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
            {
                if (Page <= 1)
                    return;

                Page--;
                LoadInvoice(StartDate, EndDate, InvoiceNo, CreateBy, Page);
            }));

        internal void LoadInvoice(DateTime startDate, DateTime endDate, string invoiceNo = "", string createBy = "", int page = 1)
        {
            int size = 30;
            // Page 3 skips 60 rows and takes rows 61 to 90.
            int skip = (page - 1) * size;

            // The end is exclusive at the next midnight, so the whole end day is included.
            DateTime from = startDate.Date;
            // An end of 10:30 on some day gives the next day's midnight, and the start loses its
            // time of day, so both days are covered in full.
            DateTime to = endDate.AddDays(1).Date;

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var q = db.From<Invoice>()
                        .Where(i => i.StoreId == App.loginInfo.StoreId && i.CreateDate >= from && i.CreateDate < to);

                    if (!string.IsNullOrWhiteSpace(invoiceNo))
                    {
                        // The typed text is passed through Common.GetInvoice, and its result must
                        // equal InvoiceNo exactly.
                        var number = Common.GetInvoice(invoiceNo);
                        q.And(i => i.InvoiceNo == number);
                    }

                    // Only a null or empty value, as from the all-users entry, drops this filter;
                    // unlike the invoice number, whitespace is not treated as blank.
                    if (!string.IsNullOrEmpty(createBy))
                    {
                        q.And(i => i.CreateBy == createBy);
                    }

                    // Counted before paging so the page count covers every match.
                    long total = db.Count(q);
                    // For example 61 matches give Ceiling(61 / 30) = 3 pages, and no matches give
                    // 0.
                    _totalPages = (int)Math.Ceiling((double)total / size);

                    q.OrderByDescending(i => i.InvoiceId).Skip(skip).Take(size);
                    // Items is replaced, not refilled, hence the RaisePropertyChanged below.
                    Items = new ObservableCollection<Invoice>(db.Select(q));
                }
            }
            catch (Exception ex)
            {
                // On failure the error is logged, the previous Items and page count stay, and the
                // notifications below still fire.
                LogHelper.WriteLog(GetType(), ex);
            }

            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
    }
}
