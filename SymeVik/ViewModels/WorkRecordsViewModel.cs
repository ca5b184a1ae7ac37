/*
 * Shows the logged-in user's work records in pages of 30, filtered to an InDate range that
 * defaults to the last 30 days. Search restarts at page 1. The next and previous commands keep the
 * page between 1 and the page count from the latest LoadItems, which counts and selects the rows
 * again on each call.
 */
using SymeVik.Helper;
using SymeVik.Languages;
using SymeVik.Model;
using Prism.Commands;
using Prism.Mvvm;
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using ServiceStack.OrmLite;

namespace SymeVik.ViewModels
{
    public class WorkRecordsViewModel : BindableBase
    {
        private int _totalPages;

        public WorkRecordsViewModel()
        {
            var now = DateTime.Now;
            EndDate = now;
            StartDate = now.AddDays(-30);
            LoadItems(StartDate, EndDate);
        }

        public ObservableCollection<WorkRecord> Items { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string CurrentPage => $"{Page} / {_totalPages}";
        public int Page { get; set; } = 1;

        private DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand => _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(x =>
        {
            // The reset is needed because a new range may have fewer pages than the current page
            // number.
            Page = 1;
            LoadItems(StartDate, EndDate);
        }));

        private DelegateCommand<object> _NextPageCommand;
        public DelegateCommand<object> NextPageCommand => _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(x =>
        {
            if (Page >= _totalPages)
            {
                return;
            }
            Page += 1;
            LoadItems(StartDate, EndDate, Page);
        }));

        private DelegateCommand<object> _PrevPageCommand;
        public DelegateCommand<object> PrevPageCommand => _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(x =>
        {
            if (Page <= 1)
            {
                return;
            }
            Page -= 1;
            LoadItems(StartDate, EndDate, Page);
        }));

        internal void LoadItems(DateTime startDate, DateTime endDate, int page = 1)
        {
            var limit = 30;

            var start = (page - 1) * limit;

            try
            {
                var from = startDate.Date;
                // The upper bound is the midnight after the end date and is exclusive, so the
                // whole end day is included. For example, an end of 14:00 on some day gives
                // midnight at the start of the next day.
                var to = endDate.AddDays(1).Date;
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var q = db.From<WorkRecord>()
                        .Where(w => w.InDate >= from && w.InDate < to && w.Username == App.loginInfo.Username);
                    var count = db.Count(q);
                    // The count is taken before paging is applied. For example, 65 matching rows
                    // give ceiling(65/30) = 3 pages, and page 2 skips 30 rows. With no rows the
                    // page count is 0, the label reads "1 / 0" and NextPage does nothing.
                    _totalPages = (int)Math.Ceiling(count / (double)limit);
                    q = q
                        .OrderByDescending(m => m.WorkRecordId)
                        .Skip(start)
                        .Take(limit);
                    var items = db.Select(q);
                    Items = new ObservableCollection<WorkRecord>(items);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. Items keeps its previous collection, or stays null after
                // a failed first load, and the notifications below still fire.
                LogHelper.WriteLog(GetType(), ex);
            }

            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
    }
}
