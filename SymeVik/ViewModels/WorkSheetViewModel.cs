/*
 * Shows work records in pages of 30, newest first, limited to a date range and optionally to one
 * username. The constructor loads the last seven days and the employee list for the user filter.
 * That list is headed by an All entry whose empty username turns the filter off. Search restarts
 * at page 1, while next and previous move within the page count from the latest LoadItems, reusing
 * the current dates and username.
 */
namespace SymeVik.ViewModels
{
    using SymeVik.Helper;
    using SymeVik.Languages;
    using SymeVik.Model;
    using SymeVik.Views;
    using Prism.Commands;
    using Prism.Mvvm;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using ServiceStack.OrmLite;

    public class WorkSheetViewModel : BindableBase
    {
        DelegateCommand<Object> _SearchCommand;
        DelegateCommand<Object> _NextPageCommand, _PrevPageCommand, _EditCommand;
        public ObservableCollection<WorkRecord> Items { get; set; }
        public List<Employee> Users { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public String Username { get; set; }
        public String CurrentPage
        {
            // Reads Page and the stored page count, for example "2 / 5"; the view sees a new value
            // only when LoadItems raises CurrentPage.
            get { return String.Format("{0} / {1}", Page, _totalPages); }
        }
        public Int32 Page { get; set; } = 1;
        int _totalPages = 0;
        public WorkSheetViewModel()
        {
            EndDate = DateTime.Now;
            StartDate = EndDate.AddDays(-7);
            LoadItems(StartDate, EndDate);
            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    Users = dbConn.Select<Employee>().ToList();
                }
            }
            catch
            {
                // A failed employee query still leaves a list, so the All entry can be inserted.
                Users = new List<Employee>();
            }
            Users.Insert(0, new Employee
            {
                FirstName = Language.All,
                Username = ""
            });
        }

        #region COMMANDS
        public DelegateCommand<Object> SearchCommand => _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>((x) =>
        {
            Page = 1;
            LoadItems(StartDate, EndDate, Username);
        }));

        public DelegateCommand<Object> NextPageCommand => _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>((x) =>
        {
            // With no matching records the page count is 0, so next does nothing.
            if (Page >= _totalPages) { return; }

            Page++;
            LoadItems(StartDate, EndDate, Username, Page);
        }));

        public DelegateCommand<Object> PrevPageCommand => _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>((x) =>
        {
            if (Page <= 1) { return; }

            Page--;
            LoadItems(StartDate, EndDate, Username, Page);
        }));

        public DelegateCommand<Object> EditCommand => _EditCommand ?? (_EditCommand = new DelegateCommand<object>((x) =>
        {
            var selectedItem = (WorkRecord)x;
            if (selectedItem == null) { return; }

            App.LoadPage(new WorkCreate(selectedItem.WorkRecordId), Language.Employee);
        }));
        #endregion

        internal void LoadItems(DateTime startDate, DateTime endDate, String username = "", Int32 page = 1)
        {
            Int32 rows = 30;
            // Page 3 skips the first 60 rows.
            int offset = (page - 1) * rows;
            try
            {
                var start = startDate.Date;
                // The range covers whole days. The start is moved to midnight, and the end to the
                // next day's midnight as an exclusive bound, so records from any time on the end
                // date are included.
                var end = endDate.AddDays(1).Date;
                using (var dbConn = App.dbFactory.Open())
                {
                    var q = dbConn.From<WorkRecord>().Where(w => w.InDate >= start && w.InDate < end);
                    if (!String.IsNullOrWhiteSpace(username))
                    {
                        q.And(u => u.Username == username);
                    }

                    // The count runs before Skip and Take, so it covers every match: 61 records
                    // give ceiling(61/30) = 3 pages.
                    var count = dbConn.Count(q);
                    _totalPages = (int)Math.Ceiling((double)count / rows);
                    q = q.OrderByDescending(m => m.WorkRecordId).Skip(offset).Take(rows);
                    var items = dbConn.Select(q);

                    this.Items = new ObservableCollection<WorkRecord>(items);
                }
            }
            catch (Exception exc)
            {
                // On failure Items and the page count keep their previous values, yet both changes
                // are still raised.
                LogHelper.WriteLog(GetType(), exc);
            }
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
    }
}
