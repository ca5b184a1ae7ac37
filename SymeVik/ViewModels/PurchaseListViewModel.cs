/*
 * Backs the purchase list, which shows purchases dated within a range, optionally filtered by
 * keywords found in the invoice number or the supplier. The list shows 30 per page, with the
 * highest purchase id first. The constructor sets the range to the last year, loads the first page
 * and builds the employee list with an "All" entry on top. The search, next and previous commands
 * set Page and call LoadItems, which recounts the pages and replaces Items. Delete removes the
 * selected purchase from the database and from the list, and edit opens the purchase form.
 */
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

namespace SymeVik.ViewModels
{
    public class PurchaseListViewModel : BindableBase
    {
        public ObservableCollection<Purchase> Items { get; set; }

        public List<Employee> Users { get; set; }

        public int Page { get; set; } = 1;

        /// <summary>
        /// Set by every LoadItems call; it stays 0 before the first load and when nothing matches,
        /// which shows as "1 / 0".
        /// </summary>
        private int _totalPages = 0;

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        public string Username { get; set; }

        public string Keywords { get; set; }

        public string CurrentPage { get { return string.Format("{0} / {1}", Page, _totalPages); } }

        public Purchase SelectedItem { get; set; }

        public PurchaseListViewModel()
        {
            var now = DateTime.Now;

            EndDate = now;
            StartDate = now.AddYears(-1);

            LoadItems(StartDate, EndDate);

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    Users = db.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(this.GetType(), ex.Message);
                Users = new List<Employee>();
            }
            // The id-0 entry heads the list as the "all" choice; it is added after both the load
            // and the fallback, so it is there even when the query fails.
            Users.Insert(0, new Employee() { FirstName = Language.All, EmployeeId = 0 });
        }

        private DelegateCommand<object> _SearchCommand;
        public DelegateCommand<object> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>((x) =>
                {
                    // A new search starts again at page 1, since the number of matches may have
                    // changed.
                    Page = 1;
                    LoadItems(StartDate, EndDate, Keywords, Page);
                }));
            }
        }

        private DelegateCommand<object> _NextPageCommand;
        public DelegateCommand<object> NextPageCommand
        {
            get
            {
                return _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>((x) =>
                {
                    // Stops at the last page; when _totalPages is 0, page 1 is already past it, so
                    // nothing loads.
                    if (Page >= _totalPages)
                        return;
                    Page++;
                    LoadItems(StartDate, EndDate, Keywords, Page);
                }));
            }
        }

        private DelegateCommand<object> _PrevPageCommand;
        public DelegateCommand<object> PrevPageCommand
        {
            get
            {
                return _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>((x) =>
                {
                    if (Page <= 1)
                        return;
                    Page--;
                    LoadItems(StartDate, EndDate, Keywords, Page);
                }));
            }
        }

        private DelegateCommand<object> _EditCommand;
        public DelegateCommand<object> EditCommand
        {
            get
            {
                return _EditCommand ?? (_EditCommand = new DelegateCommand<object>((x) =>
                {
                    var purchase = (Purchase)x;
                    // A null parameter is ignored; otherwise the purchase form opens for that
                    // purchase id.
                    if (purchase == null) return;
                    App.LoadPage(new PurchaseCreate(purchase.PurchaseId), Language.Purchase);
                }));
            }
        }

        private DelegateCommand<object> _DeleteCommand;
        public DelegateCommand<object> DeleteCommand
        {
            get
            {
                return _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>((x) =>
                {
                    // Acts on SelectedItem, not the command parameter. The row is deleted first
                    // and only then removed from Items, so a failed delete leaves the list as it
                    // was; the page count is not recomputed.
                    if (SelectedItem == null)
                        return;
                    try
                    {
                        using (IDbConnection db = App.dbFactory.Open())
                        {
                            db.Delete<Purchase>(v => v.PurchaseId == SelectedItem.PurchaseId);
                        }
                        Items.Remove(SelectedItem);
                        SelectedItem = null;
                    }
                    catch (Exception ex)
                    {
                        App.ToastMessage(ex.Message, MessageType.Error);
                    }
                }));
            }
        }

        internal void LoadItems(DateTime startDate, DateTime endDate, string keywords = "", int page = 1)
        {
            var perPage = 30;
            // Page 3 skips 60 rows and takes the next 30.
            var skip = (page - 1) * perPage;
            var s = startDate.Date;
            // The end bound is exclusive and set to midnight after the end day, so the whole end
            // day is included whatever its time of day.
            var e = endDate.AddDays(1).Date;

            try
            {
                using (IDbConnection db = App.dbFactory.Open())
                {
                    var expression = db.From<Purchase>()
                        .Where(w => w.Date >= s && w.Date < e);
                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        expression.And(v => v.InvoiceNo.Contains(keywords) || v.Supplier.Contains(keywords));
                    }
                    var count = db.Count(expression);
                    // Rounds up, so 61 matches give 3 pages and 60 give 2.
                    _totalPages = (int)Math.Ceiling((double)count / (double)perPage);
                    expression = expression.OrderByDescending(m => m.PurchaseId)
                        .Skip(skip)
                        .Take(perPage);

                    var purchases = db.Select(expression);
                    Items = new ObservableCollection<Purchase>(purchases);
                }
            }
            catch (Exception ex)
            {
                // On error, Items and _totalPages keep their earlier values, and the notifications
                // below still fire; if the first load fails, Items stays null.
                LogHelper.WriteLog(GetType(), ex);
            }
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
        }
    }
}
