/*
 * Due payments of the logged-in store are listed 30 per page, newest first, filtered by
 * creation-date range and by text in the invoice number. The constructor loads the last seven
 * years and the store's employees, with an "All" entry placed first. Search restarts at page 1.
 * Next and previous move one page within 1 to _totalPages, and each re-queries through LoadItems
 * with the current StartDate, EndDate and Keywords. LoadItems sets _totalPages, which CurrentPage
 * displays and NextPage uses as its limit. Edit opens the DueUpdate page for a row's order, and
 * Delete removes the selected payment from the database and from Items.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using Prism.Commands;
using Prism.Mvvm;
using ServiceStack.OrmLite;
using SymeVik.Model;
using SymeVik.Helper;
using SymeVik.Views;
using SymeVik.Languages;
using DuePayment = SymeVik.Model.DuePayment;

namespace SymeVik.ViewModels
{
    public class DueListViewModel : BindableBase
    {
        public ObservableCollection<DuePayment> Items { get; set; }
        public List<Employee> Users { get; set; } 
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string Username { get; set; }
        public string Keywords { get; set; }
        public int Page { get; set; } = 1;
        /// <summary>
        /// Page 2 of 5 reads "2 / 5". The view only re-reads it when LoadItems raises its change.
        /// </summary>
        public string CurrentPage => $"{Page} / {_totalPages}";
        public DuePayment SelectedItem { get; set; }

        /// <summary>
        /// This is 0 until the first successful count, and it keeps its last value when a load
        /// fails.
        /// </summary>
        private int _totalPages;
        #region Event Handler

        private DelegateCommand<object> _SearchCommand;
        private DelegateCommand<object> _NextPageCommand;
        private DelegateCommand<object> _PrevPageCommand;
        private DelegateCommand<object> _EditCommand;
        private DelegateCommand<object> _DeleteCommand;
        #endregion

        #region Event Handler

        public DelegateCommand<object> SearchCommand
        {
            get
            {
                return _SearchCommand ?? (_SearchCommand = new DelegateCommand<object>(
                        x =>
                        {
                            // The page resets because the new filter may have fewer pages than the
                            // one shown.
                            Page = 1;
                            LoadItems(StartDate, EndDate, Keywords, Page);
                        }));
            }
        }

        public DelegateCommand<object> NextPageCommand
        {
            get
            {
                return _NextPageCommand ?? (_NextPageCommand = new DelegateCommand<object>(
                        x =>
                        {
                            // With no results _totalPages is 0, so 1 >= 0 holds and the command
                            // does nothing.
                            if (Page >= _totalPages) return;
                            Page += 1;
                            LoadItems(StartDate, EndDate, Keywords, Page);
                        }));
            }
        }

        public DelegateCommand<object> PrevPageCommand
        {
            get
            {
                return _PrevPageCommand ?? (_PrevPageCommand = new DelegateCommand<object>(
                        x =>
                        {
                            if (Page <= 1) return;
                            Page -= 1;
                            LoadItems(StartDate, EndDate, Keywords, Page);
                        }));
            }
        }

        public DelegateCommand<object> EditCommand
        {
            get
            {
                return _EditCommand ?? (_EditCommand = new DelegateCommand<object>(
                        x =>
                        {
                            // The row is a DuePayment; DueUpdate takes the id of its order.
                            var obj = (DuePayment)x;
                            // A null parameter casts to null and is ignored. The order id, not the
                            // payment id, is what gets passed on.
                            if (obj == null) return;
                            App.LoadPage(new DueUpdate(obj.OrderId), Language.Sales);
                        }));
            }
        }

        public DelegateCommand<object> DeleteCommand
        {
            get
            {
                return _DeleteCommand ?? (_DeleteCommand = new DelegateCommand<object>(
                        x =>
                        {
                            // Delete works on SelectedItem, not on the command parameter.
                            if (SelectedItem == null) return;
                            try
                            {
                                using (IDbConnection dbConn = App.dbFactory.Open())
                                {
                                    dbConn.Delete<DuePayment>(v => v.DuePaymentId == SelectedItem.DuePaymentId);
                                }
                                // The row leaves the list only after the database delete returns,
                                // so a failed delete keeps it visible.
                                Items.Remove(SelectedItem);
                                SelectedItem = null;
                            }
                            catch (Exception ex) { App.ToastMessage(ex.Message, MessageType.Error); }
                        }));
            }
        }
        #endregion

        public DueListViewModel()
        {
            DateTime now = DateTime.Now;
            EndDate = now;
            // The default range runs from seven years back to now.
            StartDate = now.AddYears(-7);
            LoadItems(StartDate, EndDate, "");

            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    Users =  dbConn.Select<Employee>(c => c.StoreId == App.loginInfo.StoreId);
                }
            }
            catch { Users = new List<Employee>(); }
            // The "All" placeholder with EmployeeId 0 goes in at index 0 even when the query
            // failed.
            Users.Insert(0, new Employee(){ FirstName = Language.All, EmployeeId = 0});
        }

        /// <summary>
        /// The page number is 1-based. skip = (page - 1) * 30, so page 3 skips 60 rows.
        /// </summary>
        internal void LoadItems(DateTime startDate, DateTime endDate, string keywords = "", int page = 1)
        {
            int rows = 30;
            int skip = (page - 1) * rows;

            DateTime from = startDate.Date;
            // The upper bound is midnight after endDate and is compared with <, so the whole end
            // day is included. An end of 14:30 on day D gives D+1 at 00:00.
            DateTime to = endDate.AddDays(1).Date;

            try
            {
                using (var dbConn = App.dbFactory.Open())
                {
                    SqlExpression<DuePayment> query = dbConn.From<DuePayment>()
                        .Where(o => o.StoreId == App.loginInfo.StoreId 
                                && o.CreateDate >= from
                                && o.CreateDate < to);
                    if (!string.IsNullOrWhiteSpace(keywords))
                    {
                        // Contains becomes a substring match on InvoiceNo in the SQL.
                        query.And(v => v.InvoiceNo.Contains(keywords));
                    }

                    // The count uses the filtered query before paging. 61 rows give Ceiling(61 /
                    // 30.0) = 3 pages.
                    long totalCount = dbConn.Count(query);
                    _totalPages = (int) Math.Ceiling((double)totalCount / rows);

                    // Sorting by descending id puts the most recently inserted payments first.
                    query = query.OrderByDescending(m => m.DuePaymentId).Skip(skip).Take(rows);
                    var list = dbConn.Select(query);
                    Items = new ObservableCollection<DuePayment>(list);
                }
            }
            catch (Exception ex)
            {
                // Errors are only logged. Items keeps its previous contents, and the notifications
                // below still fire.
                LogHelper.WriteLog(GetType(), ex);
            }
            RaisePropertyChanged("Items");
            RaisePropertyChanged("CurrentPage");
            
        }
    }
}
