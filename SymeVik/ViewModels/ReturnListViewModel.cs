/*
 * Lists order returns within a date range, 30 per page, with an optional filter on invoice number.
 * The commands either reset to page 1 or step one page, then call LoadReturn. LoadReturn counts
 * the matching rows to set _totalPages, reads one page into a new Items collection, and then
 * raises change notifications. The Page setter raises no notification itself, so CurrentPage only
 * refreshes when LoadReturn runs.
 */
using ServiceStack.OrmLite;
using System;
using System.Collections.ObjectModel;
using System.Windows;
using Prism.Commands;
using Prism.Mvvm;
using SymeVik.Model;
using SymeVik.Views;
using SymeVik.Helper;
using SymeVik.Languages;

namespace SymeVik.ViewModels
{
    public class ReturnListViewModel : BindableBase
    {
        /// <summary>
        /// Set by each LoadReturn from the count of all filtered rows. NextPageCommand relies on it
        /// to stop paging.
        /// </summary>
        int _totalPages;
        private DelegateCommand<object> _InvoiceNoOnEnterCommand;
        private DelegateCommand<object> _SearchCommand;
        private DelegateCommand<object> _DetailsCommand;
        private DelegateCommand<object> _NextPageCommand;
        private DelegateCommand<object> _PrevPageCommand;

        public ObservableCollection<OrderReturn> Items { get; set; }
        public string InvoiceNo { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Username { get; set; }
        /// <summary>
        /// Reads, for example, "2 / 5".
        /// </summary>
        public string CurrentPage => $"{Page} / {_totalPages}";
        public int Page { get; set; } = 1;

        public ReturnListViewModel()
        {
            var endDate = DateTime.Now;
            StartDate = endDate.AddYears(-1);
            EndDate = endDate;
            // Starts on page 1 with a range of the last year and no invoice filter.
            LoadReturn(StartDate, EndDate);
        }

        public DelegateCommand<object> InvoiceNoOnEnterCommand =>
            _InvoiceNoOnEnterCommand ?? (_InvoiceNoOnEnterCommand = new DelegateCommand<object>(x =>
            {
                // An empty invoice box makes Enter do nothing, while SearchCommand reloads without
                // the filter.
                if (string.IsNullOrEmpty(InvoiceNo))
                    return;

                // Paging restarts because a new filter changes the total.
                Page = 1;
                LoadReturn(StartDate, EndDate, InvoiceNo);
            }));
        public DelegateCommand<object> SearchCommand =>
            _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
            {
                Page = 1;
                LoadReturn(StartDate, EndDate, InvoiceNo);
            }));
        public DelegateCommand<object> DetailsCommand =>
            _DetailsCommand ?? (_DetailsCommand = new DelegateCommand<object>(x =>
            {
                var orderReturn = (OrderReturn)x;
                // A null parameter is ignored; any other type fails the cast.
                if (orderReturn == null)
                    return;

                App.LoadPage(new ReturnCreate(orderReturn.OrderReturnId), Language.Return);
            }));
        public DelegateCommand<object> NextPageCommand =>
            _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
            {
                // With no matching rows _totalPages is 0, so 1 >= 0 and paging is blocked.
                if (Page >= _totalPages)
                    return;

                Page++;
                LoadReturn(StartDate, EndDate, InvoiceNo, Page);
            }));
        public DelegateCommand<object> PrevPageCommand =>
            _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
            {
                if (Page <= 1)
                    return;

                Page--;
                LoadReturn(StartDate, EndDate, InvoiceNo, Page);
            }));

        public void LoadReturn(DateTime startDate, DateTime endDate, string invoiceNo = "", int page = 1)
        {
            // perPage holds the page size and skip the number of rows passed over, so page 3 passes
            // over 60 rows.
            int perPage = 30;
            int skip = (page - 1) * perPage;
            try
            {
                // Rows are kept from midnight of startDate through the end of endDate's day.
                startDate = startDate.Date;
                // The upper bound is exclusive, so an endDate of 5 March 14:00 becomes 6 March
                // 00:00 and keeps all rows from 5 March.
                endDate = endDate.AddDays(1).Date;
                using (var db = App.dbFactory.Open())
                {
                    var q = db.From<OrderReturn>()
                       .Where(o => o.Date >= startDate && o.Date < endDate)
                       .OrderByDescending(m => m.OrderReturnId);
                    // A blank or whitespace-only invoice number adds no filter.
                    if (!String.IsNullOrWhiteSpace(invoiceNo))
                        q.And(v => v.InvoiceNo == invoiceNo);
                    // The count is taken before Skip/Take so it covers every match; 61 rows give
                    // ceiling(61/30) = 3 pages.
                    var total = db.Count(q);
                    _totalPages = (int) Math.Ceiling(((double) total / perPage));
                    q = q.Skip(skip).Take(perPage);
                    var result = db.Select(q);
                    Items = new ObservableCollection<OrderReturn>(result);
                }
            }
            catch (Exception ex)
            {
                // Items is assigned last, so on failure it keeps its previous list.
                LogHelper.WriteLog(GetType(), ex);
            }
            // Raised outside the try, so bindings refresh whether or not the query succeeded.
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        } 
    }
}
